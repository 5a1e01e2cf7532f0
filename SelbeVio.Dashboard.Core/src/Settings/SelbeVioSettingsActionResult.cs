/*
 * Records the outcome of a settings action: an acknowledge state, the steps processed and
 * expected, and an optional error message, all set once by the constructors and exposed through
 * read-only properties plus derived success and failure flags.
 */
using System;
using System.Reactive.Linq;
using SelbeVio.Events;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.Core.Settings
{
    public class SelbeVioSettingsActionResult
    {
        private AcknowledgeState state;

        /// <summary>
        /// Public and writable after construction, unlike the other fields; ErrorMsg reads it.
        /// </summary>
        public string errorMsg;
        private SelbeVioSettingsStep processed;
        private SelbeVioSettingsStep expected;

        /// <summary>
        /// Chains to the four-argument constructor, so a result built without a message reports
        /// String.Empty.
        /// </summary>
        public SelbeVioSettingsActionResult(AcknowledgeState state, SelbeVioSettingsStep processed, SelbeVioSettingsStep expected) : this(state, processed, expected, String.Empty)
        {
        }

        public SelbeVioSettingsActionResult(AcknowledgeState state, SelbeVioSettingsStep processed, SelbeVioSettingsStep expected, String errorMsg)
        {
            this.state = state;
            this.processed = processed;
            this.expected = expected;
            this.errorMsg = errorMsg;
        }

        public AcknowledgeState State
        {
            get { return this?.state ?? AcknowledgeState.Undefined; }
        }

        public SelbeVioSettingsStep Processed
        {
            get { return this?.processed ?? SelbeVioSettingsStep.None; }
        }

        public SelbeVioSettingsStep Expected
        {
            get { return this?.expected ?? SelbeVioSettingsStep.None; }
        }

        public string ErrorMsg
        {
            // A null message, such as one passed explicitly to the four-argument constructor,
            // reads as String.Empty.
            get { return this?.errorMsg ?? String.Empty; }
        }

        public bool Successful
        {
            get { return (this.State == AcknowledgeState.Success); }
        }

        public bool Failed
        {
            // Exact complement of Successful: any state other than Success, Undefined included,
            // counts as a failure.
            get { return (this.State != AcknowledgeState.Success); }
        }
    }
}
