namespace IXVEVO.Landarex.Server.Agent.FailureActionHandler
{
    using System;
    using IXVEVO.Displays.Common.Interop.Enum;

    /// <summary>
    /// Data Model For Failure Handler
    /// </summary>
    class FailureAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailureAction"/> class.
        /// </summary>
        public FailureAction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailureAction"/> class.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="actionDelay">The action delay.</param>
        public FailureAction(RecoverAction actionType, int actionDelay)
        {
            // Both values are stored as given, with no range check, so a negative or zero delay is
            // kept as is.
            this.Type = actionType;
            this.Delay = actionDelay;
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public RecoverAction Type
        {
            // The default constructor leaves Type at the enum's zero value and Delay at 0 until
            // they are set.
            get; set;
        }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public int Delay { get; set; }
    }
}
