/*
 * Provides process-wide logging plus text dumps of arbitrary objects. The public static write-only
 * properties of JLog check bits in LogFlags and find the caller from stack frame 1. They then
 * construct a private JLog subclass whose constructor formats one line and hands it to LogNow.
 * LogNow writes the line to the console when ConsoleLogging is set and to the Client text sink,
 * and collapses identical consecutive lines into dots plus a repeat count. Msg turns any value
 * into text: strings pass through unchanged, exceptions become a chain of type, message and
 * backtrace, and other objects go to ObjectInfo. ObjectInfo walks objects by reflection, calling
 * their parameterless getters recursively down to Depth while skipping any getter already running
 * on the call stack.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log
{
    /// <summary>
    /// Instances are never kept: constructing a JLog is the act of logging. Because every
    /// constructor is private, only the nested subclasses and JLog's own static members can create
    /// one.
    /// </summary>
    public class JLog
    {
        /// <summary>
        /// Bit values are tested with bitwise AND against LogFlags. For All (247), the tests for
        /// Error, Assert and Info are non-zero, but 247 &amp; 8 is 0, so setting LogFlags to All
        /// leaves Finalize messages off.
        /// </summary>
        public struct LogFlag
        {
            public const int None = 0;
            public const int Error = 1;
            public const int Assert = 2;
            public const int Info = 4;
            public const int Finalize = 8;
            public const int All = 247;
        }

        /// <summary>
        /// Zero suppresses every message in LogNow, including ones from setters that test no flag
        /// bit, such as Temp.
        /// </summary>
        private static int logFlags;
        private static bool consoleLogging;
        /// <summary>
        /// Created lazily by the Client getter, so it stays null until the first message is written
        /// or a client is assigned.
        /// </summary>
        private static IText client;
        /// <summary>
        /// Holds the last distinct formatted line that was written. It is used for repeat detection
        /// and is exposed read-only through History.
        /// </summary>
        private static string previousMsg;
        /// <summary>
        /// Counts consecutive duplicates of previousMsg that have been printed as dots since
        /// previousMsg was written.
        /// </summary>
        private static int repeatCount = 0;

        /// <summary>
        /// Only Error is enabled by default, so Info, Assert and Finalize output stays off until a
        /// caller sets LogFlags. ConsoleLogging starts false, so output goes only to Client.
        /// </summary>
        static JLog()
        {
            repeatCount = 0;
            LogFlags = LogFlag.Error;
        }

        private JLog()
        {

        }

        /// <summary>
        /// A null message is ignored; any other message is written immediately as a side effect of
        /// construction.
        /// </summary>
        private JLog(string msg)
        {
            if (msg != null)
                LogNow(msg);
        }

        /// <summary>
        /// Formats id, timestamp, sender and object text into one line before the single-string
        /// constructor logs it.
        /// </summary>
        private JLog(string id, object obj, string sender)
            : this(Format(id, obj, sender))
        {
        }

        /// <summary>
        /// Logs a closing message and then terminates the whole process, so none of the caller's
        /// code runs afterwards.
        /// </summary>
        private class Quit : JLog
        {
            /// <summary>
            /// The "Logging closed" line still passes through LogNow, so it is dropped if LogFlags
            /// is zero; the exit code is 0.
            /// </summary>
            public Quit()
            {
                new JLog("Quit", "Logging closed", "");
                System.Environment.Exit(0);
            }

            /// <summary>
            /// The base constructor has already logged the message through the normal path before
            /// this body runs.
            /// </summary>
            public Quit(string msg)
                : base("Quit", msg, "")
            {
                // ConsoleLogging is switched on only after the base call, so the direct WriteLine
                // is what makes the message reach standard output even when console logging was
                // off.
                ConsoleLogging = true;
                Console.Out.WriteLine(msg);
                // Inside JLog, StackTrace names the nested class below, so this logs a backtrace
                // of the current stack before the process exits with code 1.
                new StackTrace();

                // exit with error value
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Shadows System.Diagnostics.StackTrace within JLog, which is why the surrounding code
        /// spells out the full name whenever it needs a real stack trace.
        /// </summary>
        private class StackTrace : JLog
        {
            /// <summary>
            /// Passes an empty, non-null string, so the output is just the backtrace with no
            /// leading text.
            /// </summary>
            public StackTrace()
                : this("")
            {
            }

            /// <summary>
            /// The implicit base constructor JLog() logs nothing, so output comes only from the
            /// JLog created in the body.
            /// </summary>
            public StackTrace(string msg)
            {
                // A null message is redirected to the parameterless form rather than concatenated.
                if (msg == null)
                {
                    new StackTrace();
                    return;
                }
                // The backtrace is captured here, so it includes frames of the logging code itself
                // above the real caller.
                new JLog("StackTrace", msg + "\n" + Msg.Trace(), "");
            }

            public StackTrace(System.Exception ex)
            {
                if (ex == null)
                {
                    new StackTrace();
                    return;
                }
                // Msg(object) turns the exception into "Exception caught:" followed by its type,
                // message and backtrace, and then the same for each inner exception.
                new JLog("StackTrace", new Msg(ex).ToString(), "");
            }
        }

        /// <summary>
        /// Tags the line with "Error"; the flag check is made by the caller, not here.
        /// </summary>
        private class Err : JLog
        {
            public Err(object obj, string sender)
                : base("Error", obj, sender)
            {
            }
        }

        private class Inform : JLog
        {
            public Inform(object obj, string sender)
                : base("Info", obj, sender)
            {
            }
        }

        private class Final : JLog
        {
            public Final(object obj, string sender)
                : base("Finalize", obj, sender)
            {
            }
        }

        private class NotImpl : JLog
        {
            public NotImpl(object msg, string sender)
                : base("Not (yet) implemented", msg, sender)
            {
            }
        }

        /// <summary>
        /// Write-only: assigning false logs "Assertion failed" as an Error line. The check is gated
        /// on the Assert bit, not the Error bit, so with the default flags assertions produce
        /// nothing.
        /// </summary>
        public static bool Assert
        {
            set
            {
                if (!value && (LogFlags & LogFlag.Assert) != 0)
                {
                    // Frame 0 is this setter, so frame 1 is the method that assigned the property;
                    // the sender text names that caller.
                    var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                    new Err("Assertion failed", sender);
                }
            }
        }

        /// <summary>
        /// The value may be any object. It is converted by Msg, so an exception yields its full
        /// backtrace chain.
        /// </summary>
        public static object Error
        {
            set
            {
                if ((LogFlags & LogFlag.Error) != 0)
                {
                    var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                    new Err(value, sender);
                }
            }
        }

        public static object Info
        {
            set
            {
                if ((LogFlags & LogFlag.Info) != 0)
                {
                    var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                    new Inform(value, sender);
                }
            }
        }

        /// <summary>
        /// Shows a modal message box whatever LogFlags holds and does not call LogNow. The empty id
        /// makes the text begin with a space before the time.
        /// </summary>
        public static object Popup
        {
            set
            {
                var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                MessageBox.Show(Format("", value, sender), "Popup");
            }
        }

        /// <summary>
        /// No flag bit is tested here, but LogNow still drops the line when LogFlags is zero. The
        /// current Windows user name is prefixed, and the line is tagged as Info.
        /// </summary>
        public static object Temp
        {
            set
            {
                var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                new Inform(Environment.UserName + ": " + new Msg(value), sender);
            }
        }

        /// <summary>
        /// Gated on the Finalize bit, which LogFlag.All does not include.
        /// </summary>
        public static object Finalize
        {
            set
            {
                if ((LogFlags & LogFlag.Finalize) != 0)
                {
                    var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                    new Final(value, sender);
                }
            }
        }

        /// <summary>
        /// Logs whenever any flag bit is set.
        /// </summary>
        public static object NotImplemented
        {
            set
            {
                if (LogFlags != 0)
                {
                    var sender = GetSender(new System.Diagnostics.StackTrace().GetFrame(1));
                    new NotImpl(value, sender);
                }
            }
        }

        /// <summary>
        /// Logs the value followed by the current backtrace whenever any flag bit is set.
        /// </summary>
        public static object Trace
        {
            set
            {
                if (LogFlags != 0)
                    new StackTrace(new Msg(value).ToString());
            }
        }

        /// <summary>
        /// Never returns: assignment terminates the process with exit code 1 after logging the
        /// value and a backtrace.
        /// </summary>
        public static object Exit
        {
            set
            {
                new Quit(new Msg(value).ToString());
            }
        }

        /// <summary>
        /// When true, LogNow also writes to Console.Out. With the default client, which itself
        /// writes to the console, each message then appears on the console twice.
        /// </summary>
        public static bool ConsoleLogging
        {
            get
            {
                return consoleLogging;
            }
            set
            {
                consoleLogging = value;
            }
        }

        public static int LogFlags
        {
            get
            {
                return logFlags;
            }
            set
            {
                logFlags = value;
            }
        }

        /// <summary>
        /// Reading never returns null: a missing client is replaced by a DefaultClient on first
        /// read, so assigning null makes the next read install a fresh default.
        /// </summary>
        public static IText Client
        {
            get
            {
                if (client == null)
                    Client = new DefaultClient();
                return client;
            }
            set
            {
                client = value;
            }
        }

        /// <summary>
        /// Null until the first non-repeated message is written.
        /// </summary>
        public static string History
        {
            get
            {
                return previousMsg;
            }
        }

        /// <summary>
        /// The getter always returns "" and the setter writes without a newline, which is why
        /// LogNow appends "\n" itself.
        /// </summary>
        private class DefaultClient : IText
        {
            public string Text
            {
                get
                {
                    return "";
                }
                set
                {
                    Console.Out.Write(value);
                }
            }
        }

        /// <summary>
        /// Describes a multicast delegate as one "Callback from" line plus one indented "To:" line
        /// per invocation-list entry. For example, two handlers give "Callback from S\n    To:A\n
        /// To:B\n". Nothing is logged unless the Info bit is set and the delegate is non-null, even
        /// when trace is true.
        /// </summary>
        public static void Callback(object sender, MulticastDelegate mcd, bool trace)
        {
            if ((LogFlags & LogFlag.Info) != 0 && mcd != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Callback from " + Utils.Id(sender));
                sb.Append("\n");
                Delegate[] invocationList = mcd.GetInvocationList();
                foreach (Delegate del in invocationList)
                {
                    sb.Append("    To:" + Utils.Id(del.Target));
                    sb.Append("\n");
                }

                if (trace)
                {
                    // Sends the text through Trace, which adds the current backtrace.
                    Trace = sb.ToString();
                }
                else
                {
                    Info = sb.ToString();
                }
            }
        }

        /// <summary>
        /// Repeat collapsing works like this. If "A" is logged three times and then "B" is logged,
        /// the first "A" is printed and stored, and the next two each print "." and leave
        /// repeatCount at 2. "B" then prints "3 times", resets the count and recurses to print "B".
        /// Lines include the HH:mm:ss time and the caller's line, so duplicates collapse only
        /// within the same second from the same call site.
        /// </summary>
        private static void LogNow(string msg)
        {
            if (msg == null)
                return;

            if (LogFlags != 0)
            {
                // Any exception thrown by the console or the Client is swallowed so that logging
                // never throws into the caller. Counters changed before the throw keep their new
                // values.
                try
                {
                    // The comparison is false while previousMsg is still null, so the first
                    // message always takes the last branch.
                    if (msg.Equals(previousMsg))
                    {
                        repeatCount++;
                        msg = ".";
                        if (ConsoleLogging)
                        {
                            Console.Out.Write(msg);
                        }
                        if (Client != null)
                        {
                            Client.Text = msg;
                        }
                    }
                    else if (repeatCount > 0)
                    {
                        // The count includes the first printed occurrence, hence +1: one original
                        // plus two dots reports "3 times".
                        string repeats = (repeatCount + 1) + " times\n";
                        repeatCount = 0;
                        if (ConsoleLogging)
                            Console.Out.WriteLine(repeats);
                        if (Client != null)
                            Client.Text = repeats + "\n";
                        // The recursion goes at most one level: repeatCount is now 0 and msg
                        // already differs from previousMsg, so the call takes the plain write
                        // branch.
                        LogNow(msg);
                    }
                    else
                    {
                        if (ConsoleLogging)
                            Console.Out.WriteLine(msg);
                        if (Client != null)
                            Client.Text = msg + "\n";
                        // This is the only place previousMsg changes, so dot lines and repeat
                        // summaries never become the comparison baseline.
                        previousMsg = msg;
                    }
                }
                catch
                {
                }
            }
        }

        private static string GetSender(StackFrame frame)
        {
            if (frame == null)
            {
                // For a null frame, this takes frame 1 of a fresh trace, which is whichever method
                // called GetSender.
                frame = new System.Diagnostics.StackTrace().GetFrame(1);
                if (frame == null)
                    return "Sender Unknown";
            }

            var method = frame.GetMethod();
            string info = method.DeclaringType.Name + " " + frame.GetFileLineNumber() + " [" + method.Name + "]";
            return info;
        }

        /// <summary>
        /// Example: id "Info", caller "Viewer 120 [Paint]" and object "x" give "Info 14:05:09
        /// Viewer 120 [Paint]&gt; x". The space after the time comes from Msg.Date, and a null
        /// object becomes "Message object == null" plus a backtrace.
        /// </summary>
        private static string Format(string id, object obj, string sender)
        {
            string str = id + " " + Msg.Date("HH:mm:ss") + (sender != null ? sender : "") + "> " + new Msg(obj);
            return str;
        }

        /// <summary>
        /// Under the default Error-only flags, the Error and NotImplemented lines appear and the
        /// Info lines are suppressed. The DateTime values go through ObjectInfo's reflection dump
        /// rather than a plain date string.
        /// </summary>
        public static void Test()
        {
            Error = "###Error Test###";
            Info = "###Info Test###";
            NotImplemented = "###NotImplemented Test###";
            Error = new DateTime();
            Info = new DateTime();
            NotImplemented = new DateTime();
        }
    }

    /// <summary>
    /// Message
    /// </summary>
    public sealed class Msg
    {
        /// <summary>
        /// Fixed at construction; ToString returns it unchanged.
        /// </summary>
        private string composedMsg;

        /// <summary>
        /// Chosen when the argument is statically typed object[] or is a literal null. Each element
        /// is converted by Msg(object) and followed by a newline, so an empty array gives "".
        /// </summary>
        public Msg(params object[] args)
        {
            if (args == null)
            {
                composedMsg = "Message object == null\n" + Trace();
                return;
            }

            composedMsg = "";

            for (int i = 0; i < args.Length; i++)
            {
                composedMsg += new Msg(args[i]).ToString() + "\n";
            }
        }

        /// <summary>
        /// Checks for exactly string first; a Msg argument is reused as text rather than dumped by
        /// reflection.
        /// </summary>
        public Msg(object obj)
        {
            if (obj == null)
            {
                composedMsg = "Message object == null\n" + Trace();
                return;
            }

            if (obj.GetType() == typeof(string))
            {
                composedMsg = Compose((string)obj);
            }
            else if (obj is Msg)
            {
                composedMsg = obj.ToString();
            }
            else if (obj is System.Exception)
            {
                composedMsg = Exception((Exception)obj);
            }
            else
            {
                // ObjectInfo may return "" when the object's own ToString is already executing
                // higher on the stack.
                composedMsg = Compose(ObjectInfo.ToString(obj));
            }
        }

        public static string Trace()
        {
            return Trace("");
        }

        /// <summary>
        /// The backtrace is captured inside this method, so its top frames are Msg.Trace and its
        /// callers in the logger.
        /// </summary>
        public static string Trace(string msg)
        {
            return msg + "\nStack backtrace:\n" + new System.Diagnostics.StackTrace();
        }

        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward, appending each type,
        /// message and stack trace. The parameter variable is reassigned while walking.
        /// </summary>
        public static string Trace(Exception ex)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("\n" + ex.GetType().Name + ": " + ex.Message + "\nStack backtrace:\n" + ex.StackTrace);

            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                buf.Append("\n" + ex.GetType().Name + ": " + ex.Message + "\nInner Stack backtrace:\n" + ex.StackTrace);
            }
            return buf.ToString();
        }

        /// <summary>
        /// GetTotalMemory(true) forces a collection, so "Free" is what that collection reclaimed
        /// and "Used" equals the post-collection size. Example: 10,000,000 bytes before and
        /// 7,000,000 after give Used 7,000,000, Heap 10,000,000 and Free 3,000,000. Calling this
        /// blocks for a full collection.
        /// </summary>
        public static string MemoryUsage()
        {
            long heapsize = GC.GetTotalMemory(false);
            long freemem = heapsize - GC.GetTotalMemory(true);
            long used = heapsize - freemem;

            return string.Format("Used:{0} bytes, Heap:{1} bytes, Free:{2} bytes.", used, heapsize, freemem);
        }

        private static string Exception(Exception ex)
        {
            return "Exception caught:" + Trace(ex);
        }

        private static string Compose(string msg)
        {
            return msg;
        }

        /// <summary>
        /// Full day and month names follow the current culture; like Date(format), the result ends
        /// with a space.
        /// </summary>
        public static string Date()
        {
            return Date("ddd-dd-MMMM-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Appends a trailing space so that callers such as JLog.Format can concatenate the next
        /// field directly.
        /// </summary>
        public static string Date(string format)
        {
            return DateTime.Now.ToString(format) + " ";
        }

        private static string Format(string varName, int value)
        {
            string str = varName + " = " + value + "\n";
            return str;
        }

        private static string Format(string varName, double value)
        {
            string str = varName + " = " + value + "\n";
            return str;
        }

        private static string Format(string varName, float value)
        {
            string str = varName + " = " + value + "\n";
            return str;
        }

        /// <summary>
        /// Writes lowercase "true" or "false" instead of bool.ToString's capitalised form.
        /// </summary>
        private static string Format(string varName, bool value)
        {
            string str = varName + " = " + (value ? "true" : "false") + "\n";
            return str;
        }

        /// <summary>
        /// Produces "name = value\n", where a null value becomes "null". Arrays and other objects
        /// both go through ObjectInfo.ToString. Example: ("DpiX", "96") gives "DpiX = 96\n".
        /// </summary>
        public static string Format(string varName, object value)
        {
            string str;
            if (value == null)
            {
                str = "null";
            }
            else
            {
                Type type = value.GetType();
                if (type.IsArray)
                {
                    str = ObjectInfo.ToString(value);
                }
                else
                {
                    str = ObjectInfo.ToString(value);
                }
            }
            string retVal = varName + " = " + str + "\n";
            return retVal;
        }

        public override string ToString()
        {
            return composedMsg;
        }

        /// <summary>
        /// Concatenates the existing text with the converted object into a new Msg; the operands
        /// are not modified.
        /// </summary>
        public static Msg operator +(Msg msg, object obj)
        {
            return new Msg(msg.ToString() + new Msg(obj));
        }
    }

    /// <summary>
    /// Reflection-based dumper whose output is indented by four spaces per level. Collections are
    /// capped at MAX_ARRAY_ITEMS entries, and nested objects are expanded only while the indent
    /// stays below Depth.
    /// </summary>
    public static class ObjectInfo
    {
        /// <summary>
        /// Maximum indent at which GetMethods still expands a getter's result recursively; deeper
        /// results are shown only by Utils.Id.
        /// </summary>
        public static int Depth
        {
            get
            {
                return depth;
            }
            set
            {
                depth = value;
            }
        }

        private const int MAX_ARRAY_ITEMS = 512;

        private static int depth = 4;

        /// <summary>
        /// The argument must be non-null; Msg checks this before calling. Every type has a public
        /// parameterless ToString, at least the inherited one, so the call-stack check always runs.
        /// If that ToString is active from frame 2 upward, the method returns "" so a ToString that
        /// logs its own object does not recurse forever.
        /// </summary>
        public static string ToString(object obj)
        {
            Type type = obj.GetType();
            System.Reflection.MethodInfo methodInfo = type.GetMethod("ToString", new Type[] { });

            if (methodInfo != null)
            {
                System.Diagnostics.StackTrace trace = new StackTrace();
                if (IsOnCallStack(obj, methodInfo, trace, 2))
                {
                    return "";
                }
            }
            return ToString(obj, 1);
        }

        public static bool IsOnCallStack(object obj, System.Reflection.MethodInfo method, System.Diagnostics.StackTrace trace)
        {
            return IsOnCallStack(obj, method, trace, 2);
        }

        /// <summary>
        /// A frame matches when its method's ReflectedType is exactly obj's runtime type and the
        /// names agree. Parameters are not compared, so any overload with that name counts. Generic
        /// methods also need the same type arguments in the same order.
        /// </summary>
        public static bool IsOnCallStack(object obj, System.Reflection.MethodInfo method, System.Diagnostics.StackTrace trace, int start)
        {
            for (int i = start; i < trace.FrameCount; i++)
            {
                System.Diagnostics.StackFrame frame = trace.GetFrame(i);
                if (frame != null)
                {
                    System.Reflection.MethodBase traceMethodBase = frame.GetMethod();
                    if (traceMethodBase.ReflectedType == obj.GetType() && traceMethodBase.Name == method.Name)
                    {
                        Type[] traceGenericArgs = traceMethodBase.GetGenericArguments();
                        Type[] methodGenericArgs = method.GetGenericArguments();
                        // Two non-generic methods match on name alone.
                        if ((traceGenericArgs == null || traceGenericArgs.Length == 0) && (methodGenericArgs == null || methodGenericArgs.Length == 0))
                        {
                            return true;
                        }
                        if (traceGenericArgs.Length == methodGenericArgs.Length)
                        {
                            for (int j = 0; j < traceGenericArgs.Length; j++)
                            {
                                if (traceGenericArgs[j] != methodGenericArgs[j])
                                {
                                    break;
                                }
                                if (j == traceGenericArgs.Length - 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches any frame, starting at frame 0, whose method's ReflectedType equals the given
        /// type.
        /// </summary>
        public static bool IsOnCallStack(Type type, System.Diagnostics.StackTrace trace)
        {
            for (int i = 0; i < trace.FrameCount; i++)
            {
                System.Diagnostics.StackFrame frame = trace.GetFrame(i);
                if (frame != null)
                {
                    System.Reflection.MethodBase traceMethodBase = frame.GetMethod();
                    if (traceMethodBase.ReflectedType == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters. Enums are tested before primitives, and arrays before IList, because
        /// arrays implement IList and would otherwise get list formatting. Types without a special
        /// case get an Id line, then their public fields, then their getter results.
        /// </summary>
        private static string ToString(object obj, int indent)
        {
            if (obj is string)
            {
                return (string)obj;
            }
            else if (obj == null)
            {
                return "object == null";
            }
            Type t = obj.GetType();
            StringBuilder strBuf = new StringBuilder();
            if (t.IsEnum)
            {
                strBuf.Append(ObjectInfo.GetEnum(obj, indent));
            }
            else if (t.IsPrimitive)
            {
                strBuf.Append(ObjectInfo.GetPrimitive(obj, indent));
            }
            else if (t.IsArray)
            {
                strBuf.Append(ObjectInfo.ToArrayString((Array)obj, indent));
            }
            else if (obj is System.Collections.IList)
            {
                strBuf.Append(ObjectInfo.ToListString((System.Collections.IList)obj, indent));
            }
            else if (obj is System.Collections.Hashtable)
            {
                strBuf.Append(ObjectInfo.ToHashtableString((System.Collections.Hashtable)obj, indent));
            }
            else if (obj is System.Drawing.Graphics)
            {
                strBuf.Append(ObjectInfo.ToGraphicsString((System.Drawing.Graphics)obj, indent));
            }
            else if (obj is System.Xml.XmlDocument)
            {
                strBuf.Append(ObjectInfo.ToXmlString((System.Xml.XmlDocument)obj, indent));
            }
            else
            {
                strBuf.Append(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(obj));
                strBuf.Append(GetFields(obj, indent));
                strBuf.Append(GetMethods(obj, indent));
                strBuf.Append("\n");
            }

            return strBuf.ToString();
        }

        /// <summary>
        /// Prefixes every line with the indent and starts the result with a newline.
        /// </summary>
        private static string IndentString(string str, int indent)
        {
            string prefix = ObjectInfo.Prefix(indent);
            string[] v = StringUtils.StringToArray(str);
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = prefix + v[i];
            }
            return "\n" + StringUtils.ArrayToString(v);
        }

        private static string GetEnum(object obj, int indent)
        {
            string prefix = ObjectInfo.Prefix(indent);

            Type t = obj.GetType();
            // Enum.GetName returns null when the value matches no single named member, such as a
            // combined flag value, leaving nothing after " = ".
            string strValue = Enum.GetName(t, obj);
            return "\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(obj) + " = " + strValue;
        }

        private static string GetPrimitive(object obj, int indent)
        {
            string prefix = ObjectInfo.Prefix(indent);

            return "\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(obj) + " = " + obj;
        }

        /// <summary>
        /// Lists only fields declared on the runtime type itself (DeclaredOnly), and only public or
        /// protected internal ones. At most 50 are shown before "and more...". A reflection failure
        /// ends the listing but keeps the lines already built.
        /// </summary>
        private static string GetFields(object obj, int indent)
        {
            string prefix = ObjectInfo.Prefix(indent);

            if (obj == null)
            {
                return "null";
            }
            StringBuilder strBuf = new StringBuilder();

            Type t = obj.GetType();
            try
            {
                System.Reflection.FieldInfo[] fields = t.GetFields(
                    System.Reflection.BindingFlags.DeclaredOnly |
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);

                int iMax = 50;
                for (int i = 0; i < fields.Length; i++)
                {
                    System.Reflection.FieldInfo fieldInfo = fields[i];
                    if (fieldInfo.IsPublic || fieldInfo.IsFamilyOrAssembly)
                    {
                        if (i == 0)
                        {
                            strBuf.Append("\n" + prefix + "Public fields of " + t.Name + " :");
                            prefix += "    ";
                        }
                        if (iMax-- > 0)
                        {
                            strBuf.Append("\n" + prefix + fieldInfo.Name + " : " + fieldInfo.GetValue(obj));
                        }
                        else
                        {
                            strBuf.Append("\n" + prefix + "and more...");
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return strBuf.ToString();
        }

        /// <summary>
        /// Walks from the runtime type up through its base classes, stopping before object, and
        /// actually invokes getter-like methods (names starting Get, Is, Has or a lowercase
        /// variant, including property getters named get_X). Any side effects of those calls
        /// therefore happen. Getters already on the current call stack are skipped so that a getter
        /// being dumped is not re-entered.
        /// </summary>
        private static string GetMethods(object obj, int indent)
        {
            string prefix = ObjectInfo.Prefix(indent);

            if (obj == null)
            {
                return "null";
            }
            StringBuilder strBuf = new StringBuilder();

            Type t = obj.GetType();
            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();

            do
            {
                System.Reflection.MethodInfo[] methods = t.GetMethods(
                    System.Reflection.BindingFlags.DeclaredOnly |
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);

                // Reset for each class level. Each level that has a qualifying getter prints its
                // own header and adds another indent step, so base-class sections nest deeper and
                // use up Depth.
                bool bFirst = false;

                for (int i = 0; i < methods.Length; i++)
                {
                    System.Reflection.MethodInfo methodInfo = methods[i];
                    string name = methodInfo.Name;
                    // Names starting with "get_Grab" are excluded even though they match the "get"
                    // prefix.
                    if (!name.StartsWith("get_Grab") &&
                        (name.StartsWith("Get") || name.StartsWith("Is") ||
                        name.StartsWith("Has") || name.StartsWith("get") ||
                        name.StartsWith("is") || name.StartsWith("has")))
                    {
                        if (methodInfo.IsPublic || methodInfo.IsFamilyOrAssembly)
                        {
                            // The trace was taken inside GetMethods, so the search starts at frame
                            // 0.
                            if (!IsOnCallStack(obj, methodInfo, trace, 0))
                            {
                                Type retType = methodInfo.ReturnType;
                                // Results of these listed types, and of any array, are shown flat:
                                // arrays and ControlCollections get element lists, and everything
                                // else gets its own ToString. Other return types take the
                                // recursive branch below.
                                if (retType == typeof(byte ) || retType == typeof(sbyte ) || retType == typeof(short ) || retType == typeof(ushort ) || retType == typeof(int ) || retType == typeof(uint ) || retType == typeof(long ) || retType == typeof(ulong ) || retType == typeof(float ) || retType == typeof(double ) || retType == typeof(System.Int16 ) || retType == typeof(System.Int32 ) || retType == typeof(System.Int64 ) || retType == typeof(System.Byte ) || retType == typeof(System.Single ) || retType == typeof(System.Double ) || retType == typeof(bool ) || retType == typeof(System.Boolean ) || retType == typeof(string ) || retType == typeof(char ) || retType == typeof(System.Exception ) || retType == typeof(System.Text.StringBuilder ) || retType == typeof(System.Char ) || retType == typeof(System.Drawing.Color ) || retType == typeof(System.Drawing.Font ) || retType == typeof(System.Drawing.Drawing2D.GraphicsPath ) || retType == typeof(System.DateTime ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Alignment ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Grid ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Key ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Orientation ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.GrayPixelDepth ) || retType == typeof(System.Drawing.Color ) || retType == typeof(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Result ) || retType == typeof(System.Drawing.Point ) || retType == typeof(System.Drawing.PointF ) || retType == typeof(System.Drawing.Rectangle ) || retType == typeof(System.Drawing.RectangleF ) || retType == typeof(System.Drawing.Size ) || retType == typeof(System.Drawing.SizeF ) || retType == typeof(System.Type ) || retType == typeof(System.Windows.Forms.Control ) || retType == typeof(System.Windows.Forms.Control.ControlCollection ) || retType.IsArray)
                                {
                                    try
                                    {
                                        if (!bFirst)
                                        {
                                            strBuf.Append("\n" + prefix + "Public get() methods of " + t.Name + " :");
                                            bFirst = true;
                                            prefix += "    ";
                                            indent++;
                                        }
                                        System.Reflection.ParameterInfo[] paramsInfo = methodInfo.GetParameters();
                                        // Only parameterless methods are invoked; overloads that
                                        // take arguments are skipped silently, but the header may
                                        // already have been written.
                                        if ((paramsInfo == null) || (paramsInfo.Length == 0))
                                        {
                                            string strMethodValue;
                                            object answer = methodInfo.Invoke(obj, null);
                                            if (answer == null)
                                            {
                                                strMethodValue = "null";
                                            }
                                            else if (answer.GetType().IsArray)
                                            {
                                                strMethodValue = ToArrayString((Array)answer, indent + 1);
                                            }
                                            else if (answer is System.Windows.Forms.Control.ControlCollection)
                                            {
                                                strMethodValue = ToControlCollectionString((System.Windows.Forms.Control.ControlCollection)answer, indent + 1);
                                            }
                                            else
                                            {
                                                strMethodValue = answer.ToString();
                                            }

                                            strBuf.Append("\n" + prefix + name + "() = " + strMethodValue);
                                        }
                                    }
                                    catch
                                    {
                                        strBuf.Append("\n" + prefix + methodInfo.Name + "() = Invokation Exception");
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (!bFirst)
                                        {
                                            strBuf.Append("\n" + prefix + "Public get() methods of " + t.Name + " :");
                                            bFirst = true;
                                            prefix += "    ";
                                            indent++;
                                        }
                                        System.Reflection.ParameterInfo[] paramsInfo = methodInfo.GetParameters();
                                        if ((paramsInfo == null) || (paramsInfo.Length == 0))
                                        {
                                            string strMethodValue;
                                            object answer = methodInfo.Invoke(obj, null);
                                            if (answer == null)
                                            {
                                                strMethodValue = "null";
                                            }
                                            else if (answer is string)
                                            {
                                                strMethodValue = (string)answer;
                                            }
                                            else if (indent < ObjectInfo.Depth)
                                            {
                                                strMethodValue = ToString(answer, indent + 1);
                                            }
                                            else
                                            {
                                                strMethodValue = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(answer);
                                            }
                                            strBuf.Append("\n" + prefix + name + "() = " + strMethodValue);
                                        }
                                    }
                                    catch
                                    {
                                        strBuf.Append("\n" + prefix + methodInfo.Name + "() = Invokation Exception");
                                    }
                                }
                            }
                        }
                    }
                }
                t = t.BaseType;
            }
            while (t != null && t != typeof(object));

            return strBuf.ToString();
        }

        /// <summary>
        /// Strings are shown verbatim and every other element by Utils.Id. "and more..." is
        /// appended once the 512-entry cap has been used up.
        /// </summary>
        private static string ToListString(System.Collections.IList list, int indent)
        {
            if (list == null)
            {
                return "null";
            }

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(list));
            prefix += "    ";

            int iMax = MAX_ARRAY_ITEMS;
            int count = list.Count;
            strBuf.Append(" Count=" + count);

            for (int i = 0; i < count; i++)
            {
                if (iMax-- <= 0)
                {
                    break;
                }
                object val = list[i];
                string strValue;
                if (val is string)
                {
                    strValue = (string)val;
                }
                else
                {
                    strValue = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(val);
                }
                strBuf.Append("\n" + prefix + "element[" + i + "] = " + strValue);
            }
            if (iMax <= 0)
            {
                strBuf.Append("\n" + prefix + "and more...");
            }
            return strBuf.ToString();
        }

        /// <summary>
        /// Shows each control by its Bounds rectangle only, capped at 512 entries.
        /// </summary>
        private static string ToControlCollectionString(System.Windows.Forms.Control.ControlCollection arr, int indent)
        {
            if (arr == null)
            {
                return "null";
            }

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(arr));
            prefix += "    ";

            int iMax = MAX_ARRAY_ITEMS;
            int length = arr.Count;
            strBuf.Append(" length=" + length);

            for (int i = 0; i < length; i++)
            {
                if (iMax-- <= 0)
                {
                    break;
                }
                System.Windows.Forms.Control val = arr[i];
                strBuf.Append("\n" + prefix + "control[" + i + "] = " + val.Bounds);
            }
            if (iMax <= 0)
            {
                strBuf.Append("\n" + prefix + "and more...");
            }
            return strBuf.ToString();
        }

        private static string ToArrayString(Array arr, int indent)
        {
            if (arr == null)
            {
                return "null";
            }

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(arr));
            prefix += "    ";

            int iMax = MAX_ARRAY_ITEMS;
            int length = arr.Length;
            strBuf.Append(" length=" + length);

            // Reference-type arrays such as string[] also pass this test through array covariance.
            // bool, string and the listed drawing structs show their values; other elements show
            // only Utils.Id.
            if (arr is object[])
            {
                for (int i = 0; i < length; i++)
                {
                    if (iMax-- <= 0)
                    {
                        break;
                    }
                    object val = ((object[])arr)[i];
                    if ((val is bool) || (val is string) || (val is System.Drawing.Color) ||
                        (val is System.Drawing.Size) || (val is System.Drawing.SizeF) ||
                        (val is System.Drawing.Rectangle) || (val is System.Drawing.RectangleF) ||
                        (val is System.Drawing.Point) || (val is System.Drawing.PointF))
                    {
                        strBuf.Append("\n" + prefix + "element[" + i + "] = " + val.ToString());
                    }
                    else
                    {
                        strBuf.Append("\n" + prefix + "element[" + i + "] = " + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(val));
                    }
                }
            }
            else
            {
                // Value-type arrays reach this branch. One-dimensional arrays list each value,
                // while multi-dimensional arrays are shown only by Array.ToString, which gives the
                // type name.
                int rank = arr.Rank;
                if (rank == 1)
                {
                    for (int i = 0; i < length; i++)
                    {
                        if (iMax-- <= 0)
                        {
                            break;
                        }
                        object val = arr.GetValue(i);
                        strBuf.Append("\n" + prefix + "element[" + i + "] = " + val);
                        if (val is uint)
                        {
                            // uint values also get a hex form from Utils.ToHex; the cast
                            // reinterprets the value as int before the call.
                            strBuf.Append(" (0x" + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.ToHex((int)(uint)val, 8) + ")");
                        }
                    }
                }
                else
                {
                    strBuf.Append("\n" + prefix + arr.ToString());
                }
            }

            if (iMax <= 0)
            {
                strBuf.Append("\n" + prefix + "and more...");
            }
            return strBuf.ToString();
        }

        /// <summary>
        /// Four spaces per level; indent 0 yields "".
        /// </summary>
        private static string Prefix(int indent)
        {
            string prefix = "";
            for (int i = 0; i < indent; i++)
                prefix += "    ";
            return prefix;
        }

        /// <summary>
        /// Entries come in the Hashtable's enumeration order, not insertion order, and i counts
        /// only the entries shown.
        /// </summary>
        private static string ToHashtableString(System.Collections.Hashtable table, int indent)
        {
            if (table == null)
            {
                return "null";
            }

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(table));
            prefix += "    ";

            int iMax = MAX_ARRAY_ITEMS;
            int length = table.Count;
            strBuf.Append(" Count=" + length);

            System.Collections.ICollection keys = table.Keys;
            int i = 0;
            foreach (object key in keys)
            {
                if (iMax-- <= 0)
                {
                    break;
                }

                object val = table[key];

                string keyStr;
                if (key is string)
                {
                    keyStr = (string)key;
                }
                else
                {
                    keyStr = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(key);
                }

                string valStr;
                if (val is string)
                {
                    valStr = (string)val;
                }
                else
                {
                    valStr = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(val);
                }

                strBuf.Append("\n" + prefix + "entry[" + i + "] = " + keyStr + " ==> " + valStr);
                i++;
            }
            if (iMax <= 0)
            {
                strBuf.Append("\n" + prefix + "and more...");
            }
            return strBuf.ToString();
        }

        /// <summary>
        /// Each line is the prefix plus Msg.Format's "name = value\n". Clip is passed as a Region
        /// object, so it gets a reflection dump rather than a one-line value.
        /// </summary>
        private static string ToGraphicsString(System.Drawing.Graphics g, int indent)
        {
            if (g == null) return "null";

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(g) + "\n");
            prefix += "    ";

            strBuf.Append(prefix + Msg.Format("Clip", g.Clip));
            strBuf.Append(prefix + Msg.Format("ClipBounds", g.ClipBounds.ToString()));
            strBuf.Append(prefix + Msg.Format("CompositingMode", g.CompositingMode.ToString()));
            strBuf.Append(prefix + Msg.Format("CompositingQuality", g.CompositingQuality.ToString()));
            strBuf.Append(prefix + Msg.Format("DpiX", g.DpiX.ToString()));
            strBuf.Append(prefix + Msg.Format("DpiY", g.DpiY.ToString()));
            strBuf.Append(prefix + Msg.Format("InterpolationMode", g.InterpolationMode.ToString()));
            strBuf.Append(prefix + Msg.Format("IsClipEmpty", g.IsClipEmpty.ToString()));
            strBuf.Append(prefix + Msg.Format("IsVisibleClipEmpty", g.IsVisibleClipEmpty.ToString()));
            strBuf.Append(prefix + Msg.Format("PageScale", g.PageScale.ToString()));
            strBuf.Append(prefix + Msg.Format("PageUnit", g.PageUnit.ToString()));
            strBuf.Append(prefix + Msg.Format("PixelOffsetMode", g.PixelOffsetMode.ToString()));
            strBuf.Append(prefix + Msg.Format("RenderingOrigin", g.RenderingOrigin.ToString()));
            strBuf.Append(prefix + Msg.Format("SmoothingMode", g.SmoothingMode.ToString()));
            strBuf.Append(prefix + Msg.Format("TextContrast", g.TextContrast.ToString()));
            strBuf.Append(prefix + Msg.Format("TextRenderingHint", g.TextRenderingHint.ToString()));
            strBuf.Append(prefix + Msg.Format("VisibleClipBounds", g.VisibleClipBounds.ToString()));

            return strBuf.ToString();
        }

        /// <summary>
        /// Serialises the whole document into a string; only the first line of the saved XML
        /// receives the indent prefix.
        /// </summary>
        private static string ToXmlString(System.Xml.XmlDocument doc, int indent)
        {
            if (doc == null) return "null";

            string prefix = ObjectInfo.Prefix(indent);

            StringBuilder strBuf = new StringBuilder();

            strBuf.Append("\n" + prefix + Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(doc) + "\n");
            prefix += "    ";

            System.IO.StringWriter sw = new System.IO.StringWriter();
            doc.Save(sw);
            strBuf.Append(prefix + sw);

            return strBuf.ToString();
        }
    }
}
