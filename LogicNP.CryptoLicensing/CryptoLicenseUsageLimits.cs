/*
 * Exposes a license's usage limits and option switches as properties backed by a shared flag word,
 * namesHandle, plus per-limit short fields and usage counters held in EvaluationData. Every getter
 * reaches SortComponent first, either directly or through the properties it reads, and then
 * returns a stored field or tests one bit of namesHandle. Limit and switch setters run only while
 * queryAvailable is true and otherwise throw InvalidOperationException carrying the windowList
 * message. Each Max setter stores its value and sets or clears the flag its Has property tests.
 * The Current properties touch EvaluationData only when the pathLength bit is set, and each
 * Remaining property subtracts Current from Max and clamps the result at zero.
 */
using System;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
    public partial class CryptoLicense
    {
        /// <summary>
        /// To get the maximum number of days the application can be used.
        /// </summary>
        public short MaxUsageDays
        {
            get
            {
                // SortComponent runs before any license state is read. The stored limit is then
                // returned as is, even when HasMaxUsageDays is false, so a caller can get 0, a
                // negative number or 32767 here.
                this.SortComponent();
                return parentUrl;
            }
            set
            {
                // Writes are accepted only while queryAvailable is true. Otherwise the setter
                // throws with the windowList string as its message, and neither the field nor the
                // flags change.
                if (queryAvailable)
                {
                    // The value is stored before the range check, so a value that switches the
                    // limit off is still kept and later returned by the getter.
                    parentUrl = value;
                    // Non-positive values and 32767 (short.MaxValue) both mean no day limit. For
                    // example, 30 sets the windowList flag, while 0, -5 or 32767 clear it.
                    if (parentUrl <= 0 || parentUrl == 32767)
                    {
                        // The mask names the other ProjectStack members but leaves out windowList,
                        // the flag HasMaxUsageDays tests, so this AND drops that flag. Only bits
                        // covered by the named members survive.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    // A real limit marks the license as day-limited. OR only adds the bit, so
                    // every other flag in namesHandle is kept.
                    namesHandle |= ProjectStack.windowList;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// Application can use this property to get and set the number of days the license has been used so far.
        /// </summary>
        public short CurrentUsageDays
        {
            get
            {
                this.SortComponent();
                // The counter comes from EvaluationData only when the pathLength bit is set in
                // namesHandle. Without that bit the property reports 0, whatever EvaluationData
                // holds.
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    return (short)EvaluationData.HideBuilder;
                }
                return 0;
            }
            set
            {
                this.SortComponent();
                // This uses the same pathLength gate as the getter: when the bit is clear, the
                // assignment is silently dropped and a later read still returns 0. Unlike the Max
                // setters, this setter does not check queryAvailable.
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    EvaluationData.HideBuilder = value;
                }
            }
        }

        /// <summary>
        /// To get how many more days the license can be used (= MaxUsageDays - CurrentUsageDays)
        /// </summary>
        public short RemainingUsageDays
        {
            get
            {
                // The subtraction is done in int and cast back to short. For example, Max 30 and
                // Current 12 give 18, while Current 40 gives -10, which is clamped to 0. The limit
                // flag is not consulted: with Max 0 this reports 0, and when pathLength is clear
                // Current reads 0, so the full Max comes back.
                short num = (short)(MaxUsageDays - CurrentUsageDays);
                if (num < 0)
                {
                    num = 0;
                }
                return num;
            }
        }

        /// <summary>
        /// To get whether the license has maximum number of days limit.
        /// </summary>
        public bool HasMaxUsageDays
        {
            get
            {
                this.SortComponent();
                // In this code, only the MaxUsageDays setter sets or clears this bit, so the
                // result reflects the last value assigned there.
                return (namesHandle & ProjectStack.windowList) != 0;
            }
        }

        /// <summary>
        /// To get the maximum number of unique days the application can be used.
        /// </summary>
        public short MaxUniqueUsageDays
        {
            get
            {
                this.SortComponent();
                // This is returned unchanged, like MaxUsageDays, and can hold a value that means
                // no limit.
                return logAvailable;
            }
            set
            {
                // Writes follow the same queryAvailable gate and exception as the other setters.
                if (queryAvailable)
                {
                    logAvailable = value;
                    // This follows the MaxUsageDays rule. For example, 10 turns the unique-day
                    // limit on, while 0, any negative value or 32767 turns it off; the value is
                    // stored either way.
                    if (logAvailable <= 0 || logAvailable == 32767)
                    {
                        // The mask leaves out wrapperCache, the flag HasMaxUniqueUsageDays reads,
                        // so the unique-day limit is switched off.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    // A positive limit below 32767 marks the license as limited by unique days.
                    namesHandle |= ProjectStack.wrapperCache;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// Application can use this property to get and set the number of unique days the license has been used so far.
        /// </summary>
        public short CurrentUniqueUsageDays
        {
            get
            {
                this.SortComponent();
                // The unique-day counter lives in EvaluationData.DisposeLine and is visible only
                // when pathLength is set. Otherwise the property reports 0.
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    return (short)EvaluationData.DisposeLine;
                }
                return 0;
            }
            set
            {
                this.SortComponent();
                // When pathLength is clear, the write is ignored without error, and no
                // queryAvailable check is made.
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    EvaluationData.DisposeLine = value;
                }
            }
        }

        /// <summary>
        /// To get how many more unique days the license can be used (= MaxUniqueUsageDays - CurrentUniqueUsageDays)
        /// </summary>
        public short RemainingUniqueUsageDays
        {
            get
            {
                // For example, Max 10 and Current 4 give 6, and Current 12 gives -2, which is
                // clamped to 0. Whether the limit flag is set is not checked.
                short num = (short)(MaxUniqueUsageDays - CurrentUniqueUsageDays);
                if (num < 0)
                {
                    num = 0;
                }
                return num;
            }
        }

        /// <summary>
        /// To get whether the license has maximum number of unique days limit.
        /// </summary>
        public bool HasMaxUniqueUsageDays
        {
            get
            {
                this.SortComponent();
                // This tests the wrapperCache bit, which the MaxUniqueUsageDays setter maintains.
                return (namesHandle & ProjectStack.wrapperCache) != 0;
            }
        }

        /// <summary>
        /// To get the maximum number of executions the application can be used.
        /// </summary>
        public short MaxExecutions
        {
            get
            {
                this.SortComponent();
                // The execution limit is returned as stored, including values that mean no limit.
                return filterInitialized;
            }
            set
            {
                if (queryAvailable)
                {
                    // The value is kept even when it disables the limit.
                    filterInitialized = value;
                    // For example, 100 enables the execution limit, while 0, negatives and 32767
                    // disable it.
                    if (filterInitialized <= 0 || filterInitialized == 32767)
                    {
                        // The mask omits containerToken, the bit HasMaxExecutions tests, so the
                        // execution limit flag is removed.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    // This sets the bit HasMaxExecutions reads.
                    namesHandle |= ProjectStack.containerToken;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// Application can use this property to get or set the number of executions the license has been used so far.
        /// </summary>
        public short CurrentExecutions
        {
            get
            {
                this.SortComponent();
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    // The execution counter is stored in EvaluationData.SortActivator and exposed
                    // only while pathLength is set in namesHandle. Otherwise the property reports
                    // 0.
                    return (short)EvaluationData.SortActivator;
                }
                return 0;
            }
            set
            {
                this.SortComponent();
                // Writes reach EvaluationData only under the same pathLength condition. Otherwise
                // they are silently discarded.
                if ((namesHandle & ProjectStack.pathLength) != 0)
                {
                    EvaluationData.SortActivator = value;
                }
            }
        }

        /// <summary>
        /// To get how many more executions the license can be used (= MaxExecutions - CurrentExecutions)
        /// </summary>
        public short RemainingExecutions
        {
            get
            {
                // For example, Max 100 and Current 37 give 63. Once Current passes Max the result
                // is clamped to 0 rather than going negative.
                short num = (short)(MaxExecutions - CurrentExecutions);
                if (num < 0)
                {
                    num = 0;
                }
                return num;
            }
        }

        /// <summary>
        /// To get whether the license has maximum number of executions limit.
        /// </summary>
        public bool HasMaxExecutions
        {
            get
            {
                this.SortComponent();
                // This tests the containerToken bit, which the MaxExecutions setter maintains.
                return (namesHandle & ProjectStack.containerToken) != 0;
            }
        }

        /// <summary>
        /// To get whether to allow the license to be used in .NET Designer.
        /// </summary>
        public bool ValidAtDesignTime
        {
            get
            {
                this.SortComponent();
                // This flag is the userDataPosition bit of namesHandle.
                return (namesHandle & ProjectStack.userDataPosition) != 0;
            }
            set
            {
                if (queryAvailable)
                {
                    // The switch setters store nothing but the bit itself: false clears it and
                    // true sets it, leaving all other flags as they were.
                    if (!value)
                    {
                        // The mask leaves out userDataPosition, so design-time validity is turned
                        // off.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    namesHandle |= ProjectStack.userDataPosition;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// To get whether to allow the license to be used in a compiled application.
        /// </summary>
        public bool ValidAtRunTime
        {
            get
            {
                this.SortComponent();
                // Run-time validity is kept in the lastQuery bit.
                return (namesHandle & ProjectStack.lastQuery) != 0;
            }
            set
            {
                if (queryAvailable)
                {
                    if (!value)
                    {
                        // The mask omits lastQuery, which clears the run-time flag.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    namesHandle |= ProjectStack.lastQuery;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// To get whether the activation count was counted on a network basis.
        /// </summary>
        public bool ActivationsAreFloating
        {
            get
            {
                this.SortComponent();
                // The floating-activation flag is the lineList bit.
                return (namesHandle & ProjectStack.lineList) != 0;
            }
            set
            {
                if (queryAvailable)
                {
                    if (!value)
                    {
                        // The mask leaves out lineList, so this clears only the floating flag
                        // among the named bits.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    namesHandle |= ProjectStack.lineList;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// To get whether to notify the license service when the license was validated.
        /// </summary>
        public bool NotifyServiceOnValidation
        {
            get
            {
                this.SortComponent();
                // The validation-notification switch is stored in the filterInitialized bit.
                return (namesHandle & ProjectStack.filterInitialized) != 0;
            }
            set
            {
                if (queryAvailable)
                {
                    if (!value)
                    {
                        // The mask omits filterInitialized, which turns notification off.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.nameInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    namesHandle |= ProjectStack.filterInitialized;
                    return;
                }
                throw new InvalidOperationException(windowList);
            }
        }

        /// <summary>
        /// To get or set whether tamper checking is enabled for the license.
        /// </summary>
        public bool EnableTamperChecking
        {
            get
            {
                this.SortComponent();
                // Tamper checking is read from the nameInitialized bit.
                return (namesHandle & ProjectStack.nameInitialized) != 0;
            }
            set
            {
                if (queryAvailable)
                {
                    if (!value)
                    {
                        // The mask leaves out nameInitialized, so tamper checking is switched off.
                        namesHandle &= (ProjectStack.optionsHandle | ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.optionsSet | ProjectStack.namesHandle | ProjectStack.valuesMap | ProjectStack.handlerSet | ProjectStack.childVariable | ProjectStack.queryAvailable | ProjectStack.windowList | ProjectStack.wrapperCache | ProjectStack.containerToken | ProjectStack.lineList | ProjectStack.keywordsInitialized | ProjectStack.fontCollection | ProjectStack.parentUrl | ProjectStack.logAvailable | ProjectStack.filterInitialized | ProjectStack.lastHandler | ProjectStack.rootAddress | ProjectStack.rootOutput | ProjectStack.captionAvailable | ProjectStack.reasonList | ProjectStack.reasonCollection | ProjectStack.wrapperSet | ProjectStack.keywordsSet | ProjectStack.childContainer | ProjectStack.lineCount | ProjectStack.captionID | ProjectStack.lockCollection | ProjectStack.windowHeader);
                        return;
                    }
                    namesHandle |= ProjectStack.nameInitialized;
                    return;
                }
                // Changing this switch while queryAvailable is false fails with the same exception
                // as every other setter in this class part.
                throw new InvalidOperationException(windowList);
            }
        }
    }
}
