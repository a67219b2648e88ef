namespace SetupMigration.UI.ViewModel
{
    #region Using Directive

    using System;
    using System.Diagnostics;
    using Execption;
    using GLibNET.Utils;
    using System.Reflection;
    using Root;

    #endregion


    /// <summary>
    /// Base class that encapsulates common code for inherited ViewModels.
    /// </summary>
    public class BaseViewModel : PropertyChangeBaseClass
    {
        /// <summary>
        /// A helper method for indicating a failure. Writes the failure and the failing method to the trace output.
        /// </summary>
        /// <param name="exception">The reason for the failure.</param>
        /// <param name="method">The name of the method that caused a failure.</param>
        internal static void DebugOut(string exception, string method)
        {
            Trace.WriteLine($"EXCEPTION: {exception} - FUNCTION: {method}()", typeof(App).Namespace);
        }
        /// <summary>
        /// A method that wraps around try-catch blocks to prevent a barrage of foggy red scribbles, which confuses developers to hell and back...
        /// </summary>
        internal static Action<Action> Try = method =>
        {
            // Any exception from the wrapped action stops here and never reaches the caller.
            try
            {
                method();
            }
            catch (Exception ex)
            {
                // Pauses in the debugger so the failure is seen at the throw site before the
                // exception is swallowed.
                if (Debugger.IsAttached) Debugger.Break();
                // The name logged is the method behind the passed delegate; for a lambda that is
                // its generated name, not the caller's.
                DebugOut(ex.Message, method.GetMethodInfo().Name);
            }
        };
    }
}
