/*
 * Gives a static logging front end in which every public Error, Warning, Show and Log variant
 * passes into Report. Each variant sets a level, whether a message box appears and whether the
 * entry is persisted. Static flags choose which variants display, and entries reach storage only
 * through the IPersistanceLogger set on PersistanceLogger; while it is null, nothing is persisted.
 * Log-level entries are counted against a limit. DisplayComms separately adds lines to one LogFrm
 * window that is created on first use. All of this state is static and shared by every caller.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace renriren.Common
{
    public class ApplicationLogger
    {
        #region RuleSet static Variable
        /// <summary>
        /// fAlwaysLog resets the counter on each Log entry, so the limit is never reached while it
        /// is true. A limit of -1 turns the cap off. CurrentCount counts Log-level entries since
        /// the last reset.
        /// </summary>
        protected static bool fAlwaysLog = true;
        protected static int fMaxLogsToBeReported = 100;
        protected static int CurrentCount = 0;

        protected static IPersistanceLogger fPersistanceLogger = null;
        protected static bool fFullErrorReport = true;
        protected static bool fDisplayLog = false;
        protected static bool fDisplayError = false; 
        protected static bool fDisplayAllErrorAndWarnings = false;

        protected static LogFrm fLogForm = null;
        #endregion

        #region Properties
        static public bool AlwaysLog
        {
            get { return fAlwaysLog; }
            set { fAlwaysLog = value; }
        }

        /// <summary>
        /// The limit counts as exceeded once CurrentCount has reached it; for example a limit of
        /// 100 with a count of 100 gives true. A limit of 0 is exceeded from the start.
        /// </summary>
        static public bool IsMaxLogsExceeded
        {
            get
            {
                if (fMaxLogsToBeReported == -1) return false;
                if (fMaxLogsToBeReported > CurrentCount) return false;
                return true;
            }
        }

        static public int MaxLogsToBeReported
        {
            get { return fMaxLogsToBeReported; }
            set
            {
                // Setting a new limit restarts the count, so earlier entries do not count against
                // it.
                fMaxLogsToBeReported = value;
                CurrentCount = 0;
            }
        }

        static public IPersistanceLogger PersistanceLogger
        {
            set { fPersistanceLogger = value; }
        }

        static public bool FullErrorReport
        {
            set { fFullErrorReport = value; }
        }

        static public bool DisplayLog
        {
            set { fDisplayLog = value; }
        }

        static public bool DisplayError
        {
            set { fDisplayError = value; }
        }
        static public bool DisplayAllErrorAndWarnings
        {
            set { fDisplayAllErrorAndWarnings = value; }

        }
        #endregion

        #region Reporting Functions
        /// <summary>
        /// Error and Warning show a box only when fDisplayAllErrorAndWarnings is set, while the
        /// Show variants follow fDisplayError; all of them persist. The overloads that take an
        /// exception read ex.Message, so ex must not be null.
        /// </summary>
        static public void Error(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Error, ClassObj, ItemID, UserMessage, ex.Message,
                ApplicationLogger.fDisplayAllErrorAndWarnings, true);
        }
        static public void Error(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Error, ClassObj, ItemID, UserMessage, "", 
                ApplicationLogger.fDisplayAllErrorAndWarnings, true);
        }
        static public void ErrorShow(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Error, ClassObj, ItemID, UserMessage, ex.Message, 
                ApplicationLogger.fDisplayError, true);
        }
        static public void ErrorShow(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Error, ClassObj, ItemID, UserMessage, "", 
                ApplicationLogger.fDisplayError, true);
        }

        static public void Warning(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Warning, ClassObj, ItemID, UserMessage, ex.Message, 
                ApplicationLogger.fDisplayAllErrorAndWarnings, true);
        }
        static public void Warning(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Warning, ClassObj, ItemID, UserMessage, "", 
                ApplicationLogger.fDisplayAllErrorAndWarnings, true);
        }
        static public void WarningShow(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Warning, ClassObj, ItemID, UserMessage, ex.Message, 
                ApplicationLogger.fDisplayError, true);
        }
        static public void WarningShow(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Warning, ClassObj, ItemID, UserMessage, "", 
                ApplicationLogger.fDisplayError, true);
        }

        /// <summary>
        /// Always displays at Advisory level and never persists. FileLogger relies on this to
        /// report its own failures without calling itself again.
        /// </summary>
        static public void Show(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Advisory, ClassObj, ItemID, UserMessage, ex.Message, true, false);
        }
        static public void Show(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Advisory, ClassObj, ItemID, UserMessage, "", true, false);
        }

        /// <summary>
        /// Log never displays, and LogShow displays only when fDisplayLog is set; both are
        /// persisted subject to the Log-level cap.
        /// </summary>
        static public void Log(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Log, ClassObj, ItemID, UserMessage, ex.Message, false, true);
        }
        static public void Log(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Log, ClassObj, ItemID, UserMessage, "", false, true);
        }
        static public void LogShow(object ClassObj, string ItemID, string UserMessage, Exception ex)
        {
            Report(ErrorLevel.Log, ClassObj, ItemID, UserMessage, ex.Message, fDisplayLog, true);
        }
        static public void LogShow(object ClassObj, string ItemID, string UserMessage)
        {
            Report(ErrorLevel.Log, ClassObj, ItemID, UserMessage, "", fDisplayLog, true);
        }

        protected static void Report(ErrorLevel level, object ClassObj,
            string ItemID, string UserMessage, string exceptMessage, bool display, bool log)
        {
            // This CR LF pair separates the user message from the exception text in the full
            // report.
            string uMsg = string.Format("{0}{1}", (char)(13), (char)(10));

            string ClassName = ClassObj.GetType().ToString();
            // A string passed as ClassObj is used as the name itself, so callers without an
            // instance can pass a label such as "CustomPortConfig".
            if ((ClassObj is string)) ClassName = ClassObj.ToString();

            // Frame 0 is Report and frame 1 is the public wrapper, so frame 2 is the method that
            // called the logger. Adding another call layer between them would shift which method
            // is named.
            StackFrame CallStack = new StackTrace().GetFrame(2);
            string MethodName = CallStack.GetMethod().Name;
            if (display)
            {
                string Title;

                string Msg = "";
                // ItemID must not be null. An empty one adds nothing, and otherwise it is shown as
                // "  <id>".
                if (ItemID.Length > 0) Msg = "  <" + ItemID + ">";
                // Advisory messages and brief mode use only the item tag as the title; full
                // reports use "Class.Method <id>". The single | evaluates both sides.
                if ((level == ErrorLevel.Advisory) |
                    (!fFullErrorReport)) Title = string.Format("{0}", Msg);
                else Title = string.Format("{0}.{1}{2}", ClassName, MethodName, Msg);

                string msg = UserMessage;
                if (msg.Length == 0) msg = "Exception Generated";
                // In full mode this replaces the "Exception Generated" substitute, so an empty
                // user message then shows only the two line breaks and the exception text.
                if (fFullErrorReport) msg = UserMessage + uMsg + uMsg + exceptMessage;

                // The icon follows the level, and Log-level boxes get no icon.
                if (level == ErrorLevel.Error)
                {
                    MessageBox.Show(msg, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    if (level == ErrorLevel.Warning)
                    {
                        MessageBox.Show(msg, Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                        if (level == ErrorLevel.Advisory)
                        {
                            MessageBox.Show(msg, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else MessageBox.Show(msg, Title, MessageBoxButtons.OK);
            }
            // The cap applies only to Log level. When it is exceeded, Report returns before
            // persisting, although any message box has already been shown.
            if (level == ErrorLevel.Log)
            {
                if (IsMaxLogsExceeded) return;
                if (ApplicationLogger.fAlwaysLog) CurrentCount = 0;
                else CurrentCount++;
            }
            if (log)
            {
                if (fPersistanceLogger != null)
                {
                    fPersistanceLogger.Log(level, ClassName, MethodName, ItemID, UserMessage, exceptMessage);
                }
            }
        }
        #endregion

        /// <summary>
        /// The first call creates and shows the window and later calls reuse it. Only _msg reaches
        /// the window.
        /// </summary>
        static public void DisplayComms(string PortName, string direction, string _msg)
        {
            if (fLogForm == null)
            {
                fLogForm = new LogFrm();
                fLogForm.Show();
            }
            fLogForm.AddLog(_msg);
        }
    }
}
