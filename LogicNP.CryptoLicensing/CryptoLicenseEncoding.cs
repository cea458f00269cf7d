/*
 * Serializes the license's fields into one byte array in two passes. The first pass reads the flag
 * word namesHandle and the extension flags in handlerSet, adds up the size of each field that is
 * present and pre-encodes the variable-length ones. The second pass allocates exactly that many
 * bytes and copies the fields in a fixed order behind a four-byte flag header. Some flags are set
 * or cleared from the field values themselves, such as user data, valuesMap and handlerSet. A
 * nested blob cached in optionsSet is built once by calling the same method with a reduced flag
 * set.
 */
using LogicNP.CryptoLicensing.Generator.NetCore;
using System;
using System.Collections.Generic;
namespace LogicNP.CryptoLicensing
{
	public partial class CryptoLicense
	{
		/// <summary>
		/// The sizing steps and the write steps must agree on every field's size. A new field
		/// therefore needs both a length step and a write step. A reader must consume fields in the
		/// order of the write steps, which differs in places from the sizing order.
		/// </summary>
		internal byte[] PublishWindow()
		{
			// Holds the length-prefixed user data. Either the short-form write under childVariable
			// or the long-form write under XmlFileTable.namesHandle consumes it, depending on its
			// size.
			byte[] userDataBytes = null;
			// Starts at 4 for the uint flag header that opens the output.
			int length = 4;
			if ((namesHandle & ProjectStack.optionsHandle) != 0)
			{
				namesHandle |= ProjectStack.optionsHandle;
				length += 4;
			}
			// The nested blob is included only when childContainer is clear.
			if ((namesHandle & ProjectStack.optionsSet) != 0 && (namesHandle & ProjectStack.childContainer) == 0)
			{
				// Saved so the flags can be restored once the nested encoding is built.
				ProjectStack savedFlags = namesHandle;
				// These two masks clear userDataPosition and then optionsSet. With optionsSet
				// cleared, the recursive call below skips this branch, so the recursion stops
				// after one level. The lastQuery bit set next marks the nested encoding.
				namesHandle &= (ProjectStack.optionsHandle | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
				namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
				namesHandle |= ProjectStack.lastQuery;
				// The nested blob is built once and cached in optionsSet. Later calls reuse it
				// without rebuilding, even if fields have changed since.
				if (optionsSet == null)
				{
					byte[] content = PublishWindow();
					optionsSet = BuilderStream.PublishDirectory(dataHeader, content);
				}
				// Restores the caller's flags plus optionsSet, discarding the nested call's flag
				// changes. Changes the nested call made to other fields, such as handlerSet or
				// rootManager, remain.
				namesHandle = (savedFlags | ProjectStack.optionsSet);
				length += optionsSet.Length;
			}
			// A DateTime stored as an 8-byte FileTime.
			if ((namesHandle & ProjectStack.namesHandle) != 0)
			{
				namesHandle |= ProjectStack.namesHandle;
				length += 8;
			}
			if ((namesHandle & ProjectStack.valuesMap) != 0)
			{
				namesHandle |= ProjectStack.valuesMap;
				length += 8;
			}
			// A two-byte length followed by the reasonCollection bytes.
			if ((namesHandle & ProjectStack.handlerSet) != 0)
			{
				namesHandle |= ProjectStack.handlerSet;
				length += reasonCollection.Length + 2;
			}
			// Encodes reasonList as UTF-8 behind a length prefix. For example, 10 bytes of text
			// get a 2-byte prefix, giving 12 bytes, while 70000 bytes get a 4-byte prefix, giving
			// 70004 bytes.
			if (!MenuSerializer.ExtractQueue(reasonList))
			{
				byte[] userDataText = System.Text.Encoding.UTF8.GetBytes(reasonList);
				byte[] userDataPrefix = null;
				// 65535 is the largest length a ushort prefix can hold.
				if (userDataText.Length > 65535)
				{
					userDataPrefix = System.BitConverter.GetBytes((uint)userDataText.Length);
					// The long form is flagged in handlerSet, not namesHandle, so it is written in
					// the extension section at the very end. Because handlerSet is then non-zero,
					// windowHeader is set further down.
					handlerSet |= XmlFileTable.namesHandle;
				}
				else
				{
					// The short form is flagged by childVariable and written right after the
					// two-byte fields.
					userDataPrefix = System.BitConverter.GetBytes((ushort)userDataText.Length);
					namesHandle |= ProjectStack.childVariable;
				}
				userDataBytes = new byte[userDataText.Length + userDataPrefix.Length];
				userDataPrefix.CopyTo(userDataBytes, 0);
				userDataText.CopyTo(userDataBytes, userDataPrefix.Length);
				length += userDataBytes.Length;
			}
			// Each of these four fields takes two bytes in the output.
			if ((namesHandle & ProjectStack.queryAvailable) != 0)
			{
				namesHandle |= ProjectStack.queryAvailable;
				length += 2;
			}
			if ((namesHandle & ProjectStack.wrapperCache) != 0)
			{
				namesHandle |= ProjectStack.wrapperCache;
				length += 2;
			}
			if ((namesHandle & ProjectStack.windowList) != 0)
			{
				namesHandle |= ProjectStack.windowList;
				length += 2;
			}
			if ((namesHandle & ProjectStack.containerToken) != 0)
			{
				namesHandle |= ProjectStack.containerToken;
				length += 2;
			}
			// One byte, written from containerToken.
			if ((namesHandle & ProjectStack.keywordsInitialized) != 0)
			{
				namesHandle |= ProjectStack.keywordsInitialized;
				length++;
			}
			if ((namesHandle & ProjectStack.fontCollection) != 0)
			{
				namesHandle |= ProjectStack.fontCollection;
				length += 2;
			}
			if ((namesHandle & ProjectStack.parentUrl) != 0)
			{
				namesHandle |= ProjectStack.parentUrl;
				length += 2;
			}
			if ((namesHandle & ProjectStack.logAvailable) != 0)
			{
				namesHandle |= ProjectStack.logAvailable;
				length += 2;
			}
			byte[] assemblyBytes = null;
			// Builds a self-describing block about the assembly identity held in windowSet. A
			// one-byte mask in rootManager says which parts follow.
			if ((namesHandle & ProjectStack.lastHandler) != 0)
			{
				namesHandle |= ProjectStack.lastHandler;
				// rootManager is rebuilt on every call. If windowSet is null, the block is just
				// this one mask byte.
				rootManager = MemorySerializer.namesSet;
				if (windowSet != null)
				{
					if (!MenuSerializer.ExtractQueue(windowSet.Name))
					{
						rootManager |= MemorySerializer.optionsHandle;
					}
					// A version part is included only when it lies between 0 and int.MaxValue − 1.
					// A part of −1, for example, fails the check and is omitted.
					if (windowSet.Version.Major < 2147483647)
					{
						if (windowSet.Version.Major >= 0)
						{
							rootManager |= MemorySerializer.userDataPosition;
						}
					}
					if (windowSet.Version.Minor < 2147483647)
					{
						if (windowSet.Version.Minor >= 0)
						{
							rootManager |= MemorySerializer.lastQuery;
						}
					}
					if (windowSet.Version.Build < 2147483647)
					{
						if (windowSet.Version.Build >= 0)
						{
							rootManager |= MemorySerializer.dataHeader;
						}
					}
					if (windowSet.Version.Revision < 2147483647)
					{
						if (windowSet.Version.Revision >= 0)
						{
							rootManager |= MemorySerializer.optionsSet;
						}
					}
					if (!MenuSerializer.ExtractQueue(windowSet.GetPublicKeyToken()))
					{
						rootManager |= MemorySerializer.valuesMap;
					}
				}
				// BinaryWriter writes Name as a length-prefixed string and each version part as a
				// 4-byte int. It writes the token as raw bytes with no length, so the token has to
				// stay last in the block.
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream, System.Text.Encoding.UTF8, leaveOpen: false);
				// The mask is cast to a single byte, so MemorySerializer bits must fit in eight
				// bits.
				binaryWriter.Write((byte)rootManager);
				if ((rootManager & MemorySerializer.optionsHandle) != 0)
				{
					binaryWriter.Write(windowSet.Name);
				}
				if ((rootManager & MemorySerializer.userDataPosition) != 0)
				{
					binaryWriter.Write(windowSet.Version.Major);
				}
				if ((rootManager & MemorySerializer.lastQuery) != 0)
				{
					binaryWriter.Write(windowSet.Version.Minor);
				}
				if ((rootManager & MemorySerializer.dataHeader) != 0)
				{
					binaryWriter.Write(windowSet.Version.Build);
				}
				if ((rootManager & MemorySerializer.optionsSet) != 0)
				{
					binaryWriter.Write(windowSet.Version.Revision);
				}
				if ((rootManager & MemorySerializer.valuesMap) != 0)
				{
					byte[] publicKeyToken = windowSet.GetPublicKeyToken();
					// An absent token is written as zero bytes while its bit stays set.
					if (publicKeyToken == null)
					{
						publicKeyToken = new byte[0];
					}
					binaryWriter.Write(publicKeyToken);
				}
				// The bytes are copied out before Close disposes the writer and its stream.
				assemblyBytes = memoryStream.ToArray();
				length += assemblyBytes.Length;
				binaryWriter.Close();
			}
			byte[] instanceBytes = null;
			// namesInstance is stored as UTF-8 behind a two-byte length.
			if ((namesHandle & ProjectStack.captionAvailable) != 0)
			{
				namesHandle |= ProjectStack.captionAvailable;
				byte[] instanceText = System.Text.Encoding.UTF8.GetBytes(namesInstance);
				byte[] instancePrefix = System.BitConverter.GetBytes((ushort)instanceText.Length);
				instanceBytes = new byte[instanceText.Length + instancePrefix.Length];
				instancePrefix.CopyTo(instanceBytes, 0);
				instanceText.CopyTo(instanceBytes, 2);
				length += instanceBytes.Length;
			}
			// nameInitialized is stored behind a length of a single byte.
			if ((namesHandle & ProjectStack.reasonList) != 0)
			{
				namesHandle |= ProjectStack.reasonList;
				length += nameInitialized.Length + 1;
			}
			// Eight bytes holding captionAvailable.Ticks.
			if ((namesHandle & ProjectStack.keywordsSet) != 0)
			{
				namesHandle |= ProjectStack.keywordsSet;
				length += 8;
			}
			byte[] variableBytes = null;
			// firstVariable is stored as UTF-8 behind a two-byte length. This same flag also
			// suppresses the nested blob above.
			if ((namesHandle & ProjectStack.childContainer) != 0)
			{
				namesHandle |= ProjectStack.childContainer;
				byte[] variableText = System.Text.Encoding.UTF8.GetBytes(firstVariable);
				byte[] variablePrefix = System.BitConverter.GetBytes((ushort)variableText.Length);
				variableBytes = new byte[variableText.Length + variablePrefix.Length];
				variablePrefix.CopyTo(variableBytes, 0);
				variableText.CopyTo(variableBytes, 2);
				length += variableBytes.Length;
			}
			// Four bytes holding timerInstance.
			if ((namesHandle & ProjectStack.captionID) != 0)
			{
				namesHandle |= ProjectStack.captionID;
				length += 4;
			}
			// lockCollection reflects whether valuesMap is non-zero, whatever the caller set. The
			// else mask clears only that bit.
			if ((int)valuesMap != 0)
			{
				namesHandle |= ProjectStack.lockCollection;
				length++;
			}
			else
			{
				namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.windowHeader);
			}
			// In the same way, windowHeader follows whether handlerSet is non-zero. Its byte
			// carries the extension bits that the steps below read.
			if ((int)handlerSet != 0)
			{
				namesHandle |= ProjectStack.windowHeader;
				length++;
			}
			else
			{
				namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection);
			}
			// Extension fields are gated on handlerSet bits rather than namesHandle. They are
			// sized here and written after the handlerSet byte.
			if ((handlerSet & XmlFileTable.userDataPosition) != 0)
			{
				length += 8;
			}
			if ((handlerSet & XmlFileTable.lastQuery) != 0)
			{
				length += addressDisposed.Length + 2;
			}
			byte[] versionBytes = null;
			if ((handlerSet & XmlFileTable.dataHeader) != 0)
			{
				byte[] versionText = System.Text.Encoding.UTF8.GetBytes(lastVersion);
				byte[] versionPrefix = System.BitConverter.GetBytes((ushort)versionText.Length);
				versionBytes = new byte[versionText.Length + versionPrefix.Length];
				versionPrefix.CopyTo(versionBytes, 0);
				versionText.CopyTo(versionBytes, 2);
				length += versionBytes.Length;
			}
			// Second pass: copies each field into an array of exactly the counted size.
			byte[] result = new byte[length];
			int offset = 0;
			// The header is written after every flag adjustment, so it carries the final
			// namesHandle. Its byte order is BitConverter's machine order.
			System.BitConverter.GetBytes((uint)namesHandle).CopyTo(result, offset);
			offset += 4;
			if ((namesHandle & ProjectStack.optionsHandle) != 0)
			{
				// lastHandler is written as a 4-byte int.
				System.BitConverter.GetBytes((int)lastHandler).CopyTo(result, offset);
				offset += 4;
			}
			if ((namesHandle & ProjectStack.namesHandle) != 0)
			{
				System.BitConverter.GetBytes(rootAddress.ToFileTime()).CopyTo(result, offset);
				offset += 8;
			}
			if ((namesHandle & ProjectStack.valuesMap) != 0)
			{
				System.BitConverter.GetBytes(rootOutput.ToFileTime()).CopyTo(result, offset);
				offset += 8;
			}
			if ((namesHandle & ProjectStack.handlerSet) != 0)
			{
				// The length is written as a two-byte short before the array bytes.
				System.BitConverter.GetBytes((short)reasonCollection.Length).CopyTo(result, offset);
				offset += 2;
				reasonCollection.CopyTo(result, offset);
				offset += reasonCollection.Length;
			}
			if ((namesHandle & ProjectStack.queryAvailable) != 0)
			{
				System.BitConverter.GetBytes(fontCollection).CopyTo(result, offset);
				offset += 2;
			}
			// windowList is written before wrapperCache, the reverse of the sizing order. Only the
			// total mattered there, but readers depend on this order.
			if ((namesHandle & ProjectStack.windowList) != 0)
			{
				System.BitConverter.GetBytes(parentUrl).CopyTo(result, offset);
				offset += 2;
			}
			if ((namesHandle & ProjectStack.wrapperCache) != 0)
			{
				System.BitConverter.GetBytes(logAvailable).CopyTo(result, offset);
				offset += 2;
			}
			if ((namesHandle & ProjectStack.containerToken) != 0)
			{
				System.BitConverter.GetBytes(filterInitialized).CopyTo(result, offset);
				offset += 2;
			}
			if ((namesHandle & ProjectStack.keywordsInitialized) != 0)
			{
				result[offset] = (byte)containerToken;
				offset++;
			}
			if ((namesHandle & ProjectStack.fontCollection) != 0)
			{
				System.BitConverter.GetBytes(lineList).CopyTo(result, offset);
				offset += 2;
			}
			if ((namesHandle & ProjectStack.parentUrl) != 0)
			{
				System.BitConverter.GetBytes(keywordsInitialized).CopyTo(result, offset);
				offset += 2;
			}
			if ((namesHandle & ProjectStack.logAvailable) != 0)
			{
				System.BitConverter.GetBytes(wrapperCache).CopyTo(result, offset);
				offset += 2;
			}
			// The short-form user data, prefix included.
			if ((namesHandle & ProjectStack.childVariable) != 0)
			{
				userDataBytes.CopyTo(result, offset);
				offset += userDataBytes.Length;
			}
			// The nested blob is copied only when it exists and is non-empty.
			if ((namesHandle & ProjectStack.optionsSet) != 0 && optionsSet != null && optionsSet.Length != 0)
			{
				optionsSet.CopyTo(result, offset);
				offset += optionsSet.Length;
			}
			// The assembly-identity block built in the first pass.
			if ((namesHandle & ProjectStack.lastHandler) != 0)
			{
				assemblyBytes.CopyTo(result, offset);
				offset += assemblyBytes.Length;
			}
			if ((namesHandle & ProjectStack.captionAvailable) != 0)
			{
				instanceBytes.CopyTo(result, offset);
				offset += instanceBytes.Length;
			}
			if ((namesHandle & ProjectStack.reasonList) != 0)
			{
				// The one-byte length comes first, then the nameInitialized bytes.
				result[offset] = (byte)nameInitialized.Length;
				offset++;
				nameInitialized.CopyTo(result, offset);
				offset += nameInitialized.Length;
			}
			if ((namesHandle & ProjectStack.keywordsSet) != 0)
			{
				System.BitConverter.GetBytes(captionAvailable.Ticks).CopyTo(result, offset);
				offset += 8;
			}
			if ((namesHandle & ProjectStack.childContainer) != 0)
			{
				variableBytes.CopyTo(result, offset);
				offset += variableBytes.Length;
			}
			if ((namesHandle & ProjectStack.captionID) != 0)
			{
				System.BitConverter.GetBytes(timerInstance).CopyTo(result, offset);
				offset += 4;
			}
			// One byte from valuesMap, present only when it is non-zero.
			if ((namesHandle & ProjectStack.lockCollection) != 0)
			{
				result[offset] = (byte)valuesMap;
				offset++;
			}
			// One byte holding handlerSet's low bits, which tell a reader which extension fields
			// follow.
			if ((namesHandle & ProjectStack.windowHeader) != 0)
			{
				result[offset] = (byte)handlerSet;
				offset++;
			}
			if ((handlerSet & XmlFileTable.userDataPosition) != 0)
			{
				// outputHandle is written as an 8-byte FileTime.
				System.BitConverter.GetBytes(outputHandle.ToFileTime()).CopyTo(result, offset);
				offset += 8;
			}
			if ((handlerSet & XmlFileTable.lastQuery) != 0)
			{
				// A two-byte length, then the addressDisposed bytes.
				System.BitConverter.GetBytes((short)addressDisposed.Length).CopyTo(result, offset);
				offset += 2;
				addressDisposed.CopyTo(result, offset);
				offset += addressDisposed.Length;
			}
			if ((handlerSet & XmlFileTable.dataHeader) != 0)
			{
				// lastVersion, pre-encoded as UTF-8 behind a two-byte length.
				versionBytes.CopyTo(result, offset);
				offset += versionBytes.Length;
			}
			// Long-form user data with its 4-byte prefix always comes last.
			if ((handlerSet & XmlFileTable.namesHandle) != 0)
			{
				userDataBytes.CopyTo(result, offset);
				offset += userDataBytes.Length;
			}
			return result;
		}
	}
}
