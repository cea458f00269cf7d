using System.Windows.Forms;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	internal class ActivatorDesigner : UserControl { }
	internal class GroupToken : UserControl { }
	internal class TreeNodeList : UserControl { }
	internal class ContextSet : UserControl { }
	internal class TreeNodeStack : UserControl { }
	internal class GroupOptions : UserControl { }
	internal class AssemblyEventArgs : UserControl { }
	internal class ResourceHelper : UserControl { }
	internal class FunctionResolver : UserControl { }
}
