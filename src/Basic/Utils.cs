#region Organization using directives

using System;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
#region Utils

/// <summary>
/// Stateless helpers shared by the display layer. Nothing here keeps state except the lazy Random,
/// the last UniqueDateTime value and the OS-version flag.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Created on first use without a lock, so two threads calling at once may each create their
    /// own instance.
    /// </summary>
    public static Random Random
    {
        get
        {
            if (random == null)
            {
                random = new Random();
            }

            return random;
        }
    }

    public static bool RandomBool
    {
        get
        {
            // Next(1, 3) returns 1 or 2, so each outcome has a one-in-two chance.
            return Random.Next(1, 3) == 2;
        }
    }

    /// <summary>
    /// Returns null, never an empty list, when either input is null or empty or nothing matches.
    /// The result keeps the order of list1. A duplicate in list1 is added once for each time it
    /// occurs, provided it has a match. The cost is list1.Count * list2.Count comparisons.
    /// </summary>
    public static IList Intersect(IList list1, IList list2)
    {
        if (list1 == null || list1.Count == 0 ||
            list2 == null || list2.Count == 0)
        {
            return null;
        }

        IList list = null;

        foreach (object ob1 in list1)
        {
            foreach (object ob2 in list2)
            {
                if (Compare.Equals(ob1, ob2))
                {
                    if (list == null)
                    {
                        list = new List<object>();
                    }

                    list.Add(ob1);
                    // Stop at the first match so one element of list1 is added at most once per
                    // occurrence.
                    break;
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Same rules as the IList overload, applied to arrays of any element type.
    /// </summary>
    public static IList Intersect(Array array1, Array array2)
    {
        if (array1 == null || array1.Length == 0 ||
            array2 == null || array2.Length == 0)
        {
            return null;
        }

        IList list = null;

        foreach (object ob1 in array1)
        {
            foreach (object ob2 in array2)
            {
                if (Compare.Equals(ob1, ob2))
                {
                    if (list == null)
                    {
                        list = new List<object>();
                    }

                    list.Add(ob1);
                    break;
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Typed form of Intersect with the same null-instead-of-empty rule.
    /// </summary>
    public static IList<T> Intersect<T>(IList<T> list1, IList<T> list2) where T : class
    {
        if (IsNullOrEmpty<T>(list1) || IsNullOrEmpty<T>(list2))
        {
            return null;
        }

        IList<T> common = null;

        foreach (T ob1 in list1)
        {
            foreach (T ob2 in list2)
            {
                if (Compare.Equals(ob1, ob2))
                {
                    if (common == null)
                    {
                        common = new List<T>();
                    }

                    common.Add(ob1);
                    break;
                }
            }
        }

        return common;
    }

    /// <summary>
    /// Takes a snapshot of the current process threads. Each thread gets one formatted block
    /// followed by a separator line.
    /// </summary>
    public static string ProcessThreadInfo
    {
        get
        {
            Process process = Process.GetCurrentProcess();
            ProcessThreadCollection threads = process.Threads;
            int count = threads.Count;

            StringBuilder sb = new StringBuilder();
            sb.Append("\nnumber of process threads: " + count);

            for (int i = 0; i < count; i++)
            {
                ProcessThread t = threads[i];

                if (t != null)
                {
                    sb.Append("\n" + ObjectInfo.ToString(t));
                    sb.Append("-------------------------------\n");
                }
            }

            sb.Append("\n");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Is testValue is between value1 and value2?
    /// </summary>
    /// <param name="value1">bound value1</param>
    /// <param name="testValue">value to be tested</param>
    /// <param name="value2">bound value2</param>
    /// <returns>true if testValue is bounded by value1 and value2 (inclusive)</returns>
    public static bool IsBounded(int value1, int testValue, int value2)
    {
        // The bounds may be given in either order. IsBounded(10, 5, 0) is true.
        int low = Math.Min(value1, value2);
        int high = Math.Max(value1, value2);

        return testValue >= low && testValue <= high;
    }

    /// <summary>
    /// Is testValue is between value1 and value2?
    /// </summary>
    /// <param name="value1">bound value1</param>
    /// <param name="testValue">value to be tested</param>
    /// <param name="value2">bound value2</param>
    /// <returns>true if testValue is bounded by value1 and value2 (inclusive)</returns>
    public static bool IsBounded(float value1, float testValue, float value2)
    {
        float low = Math.Min(value1, value2);
        float high = Math.Max(value1, value2);

        return testValue >= low && testValue <= high;
    }

    /// <summary>
    /// Is testValue is between value1 and value2?
    /// </summary>
    /// <param name="value1">bound value1</param>
    /// <param name="testValue">value to be tested</param>
    /// <param name="value2">bound value2</param>
    /// <returns>true if testValue is bounded by value1 and value2 (inclusive)</returns>
    public static bool IsBounded(double value1, double testValue, double value2)
    {
        double low = Math.Min(value1, value2);
        double high = Math.Max(value1, value2);

        return testValue >= low && testValue <= high;
    }

    /// <summary>
    /// bound the test value to the range [value1, value2] inclusive
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="testValue"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static int Bound(int value1, int testValue, int value2)
    {
        // The bounds may be given in either order. Bound(10, 15, 0) returns 10 and Bound(10, -3,
        // 0) returns 0.
        int low = Math.Min(value1, value2);
        int high = Math.Max(value1, value2);

        if (testValue > low)
        {
            if (testValue > high)
            {
                return high;
            }

            return testValue;
        }

        return low;
    }

    /// <summary>
    /// bound the test value to the range [value1, value2] inclusive
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="testValue"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static float Bound(float value1, float testValue, float value2)
    {
        float low = Math.Min(value1, value2);
        float high = Math.Max(value1, value2);

        // Written as negated comparisons so that a NaN testValue fails both tests and returns high
        // rather than NaN.
        if (!(testValue <= low))
        {
            if (!(testValue <= high))
            {
                return high;
            }

            return testValue;
        }

        return low;
    }

    /// <summary>
    /// bound the test value to the range [value1, value2] inclusive
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="testValue"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static double Bound(double value1, double testValue, double value2)
    {
        double low = Math.Min(value1, value2);
        double high = Math.Max(value1, value2);

        // Negated comparisons, as in the float overload: a NaN testValue maps to high.
        if (!(testValue <= low))
        {
            if (!(testValue <= high))
            {
                return high;
            }

            return testValue;
        }

        return low;
    }

    /// <summary>
    /// bound the test size to the range value1 - value2
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="testValue"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static Size Bound(Size value1, Size testValue, Size value2)
    {
        // Width and height are clamped independently, each with the bounds in either order.
        return new Size(
            Bound(value1.Width, testValue.Width, value2.Width),
            Bound(value1.Height, testValue.Height, value2.Height));
    }

    /// <summary>
    /// provide the base filename of a full path on disk
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static string BaseName(string filename)
    {
        if (filename != null)
        {
            // Only one trailing separator is removed, so "c:\dir\" gives "dir".
            if (filename.EndsWith("/") || filename.EndsWith("\\"))
            {
                filename = filename.Substring(0, filename.Length - 1);
            }

            int ndx = filename.LastIndexOf("/");

            // A separator at index 0 counts as not found, so "/x" is returned unchanged. A forward
            // slash found past index 0 wins over any backslash.
            if (ndx <= 0)
            {
                ndx = filename.LastIndexOf("\\");
            }

            if (ndx > 0)
            {
                int len = filename.Length;
                filename = filename.Substring(ndx + 1, len - (ndx + 1));
            }
        }

        return filename;
    }

    /// <summary>
    /// provide the path from a full path on disk
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static string GetPath(string filename)
    {
        // Returns "" for null input, for input with no separator, and for input whose only
        // separator is at index 0. The result has no trailing separator: "c:\a\b.txt" gives
        // "c:\a".
        string path = "";

        if (filename != null)
        {
            int ndx = filename.LastIndexOf("\\");

            if (ndx > 0)
            {
                path = filename.Substring(0, ndx);
            }
            else
            {
                ndx = filename.LastIndexOf("/");

                if (ndx > 0)
                {
                    path = filename.Substring(0, ndx);
                }
            }
        }

        return path;
    }

    /// <summary>
    /// provide the extension from a full path on disk
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static string GetExtension(string filename)
    {
        // Returns null for null input. Returns "" when the base name has no dot, starts with its
        // only dot (".cfg"), or ends with a dot. Otherwise the text after the last dot is
        // lowercased: "Scan.DCM" gives "dcm".
        if (filename != null)
        {
            filename = BaseName(filename);
            int ndx = filename.LastIndexOf('.');

            if (ndx > 0 && ndx < filename.Length - 1)
            {
                return filename.Substring(ndx + 1).ToLower();
            }
            else
            {
                return "";
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Builds a diagnostic label such as "Int32[]#4_H(1234)". The hash part depends on the object's
    /// GetHashCode and is not unique.
    /// </summary>
    public static string Id(object ob)
    {
        if (ob != null)
        {
            Type t = ob.GetType();
            string label;

            if (t == typeof(string))
            {
                label = "\"" + ob + "\"";
            }
            else if (t.IsArray)
            {
                label = t.Name + "#" + ((Array)ob).Length;
            }
            else
            {
                label = t.Name;
            }

            return label + "_H(" + ob.GetHashCode() + ")";
        }
        else
        {
            return "null";
        }
    }

    /// <summary>
    /// compute an estimate of the numer of bytes needed to represent an object
    /// (different from CLR SizeOf method)
    /// </summary>
    /// <param name="ob"></param>
    /// <returns></returns>
    public static int ByteLength(object ob)
    {
        // The result is an estimate for memory bookkeeping, not an exact size.
        int length;

        if (ob is IPrimitiveArray)
        {
            // Uses the element count reported by the array, not a byte count.
            length = (ob as IPrimitiveArray).NumberOfElements;
        }
        else if (ob is Array)
        {
            Array array = (Array)ob;
            int numElements = array.Length;

            if (numElements == 0)
            {
                return 0;
            }

            if (ArrayFactory.IsPrimitive(array))
            {
                length = Buffer.ByteLength(array);
            }
            else
            {
                // Non-primitive arrays are charged a flat 777 per element, the same figure used
                // below for any other object.
                length = numElements * 777;
            }
        }
        else if (ob is Image)
        {
            try
            {
                // packed 32 bits per pixel
                Image image = ob as Image;
                // A 100 x 50 image counts as 100 * 50 * 4 = 20000 bytes.
                length = image.Width * image.Height * 4;
            }
            catch
            {
                // Fixed 256 KiB (262144 bytes) estimate used when reading the image size throws.
                length = 256 * 1024;
            }
        }
        else
        {
            length = 777;
        }

        return length;
    }

    public static void Sleep(long ms)
    {
        // Zero or negative durations return at once. Any exception from the sleep is swallowed.
        if (ms > 0)
        {
            try
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(ms));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Depth-first search for a type through an assembly and everything it references. Assembly
    /// full names are added to done so cyclic references are searched only once. An exception
    /// anywhere, including a failed Assembly.Load, ends the search of that branch and returns null.
    /// </summary>
    private static Type GetType(string className, Assembly entry, IList done)
    {
        if (className != null && entry != null && !done.Contains(entry.FullName))
        {
            try
            {
                Type t = entry.GetType(className);

                if (t != null)
                {
                    return t;
                }

                done.Add(entry.FullName);

                AssemblyName[] subs = entry.GetReferencedAssemblies();

                if (subs != null && subs.Length > 0)
                {
                    foreach (AssemblyName an in subs)
                    {
                        Assembly asm = Assembly.Load(an);
                        t = GetType(className, asm, done);

                        if (t != null)
                        {
                            return t;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        return null;
    }

    /// <summary>
    /// create an object given its fully qualified type name
    /// </summary>
    /// <param name="className"></param>
    /// <returns></returns>
    public static object CreateInstance(string className)
    {
        // Needs a public parameterless constructor. Without one GetConstructor returns null, and
        // the resulting exception is logged and null is returned.
        if (className != null)
        {
            try
            {
                Type t = BaseWrapper.GetType(className);

                if (t != null)
                {
                    ConstructorInfo dflt = t.GetConstructor(new Type[0]);
                    return dflt.Invoke(null);
                }
                else
                {
                    JLog.Info = "Cannot find type: " + className;
                }
            }
            catch (Exception e)
            {
                JLog.Error = e;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null and logs when the type cannot be built through its public parameterless
    /// constructor.
    /// </summary>
    public static object CreateInstance(Type theType)
    {
        try
        {
            ConstructorInfo dflt = theType.GetConstructor(new Type[0]);
            return dflt.Invoke(null);
        }
        catch
        {
            try
            {
                ConstructorInfo dflt = theType.GetConstructor(new Type[0]);
                return dflt.Invoke(null);
            }
            catch (Exception e)
            {
                JLog.Info = e;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when owner is null, when no public method has that name, or when the name is
    /// ambiguous between overloads.
    /// </summary>
    public static MethodInfo GetMethod(string methodName, object owner)
    {
        MethodInfo method = null;

        try
        {
            method = owner.GetType().GetMethod(methodName);
        }
        catch
        {
        }

        return method;
    }

    public static IList MakeList(object[] array)
    {
        if (array == null)
        {
            return null;
        }

        List<object> list = new List<object>();

        for (int i = 0; i < array.Length; i++)
        {
            list.Add(array[i]);
        }

        return list;
    }

    public static string Represent(float val, int decimals)
    {
        // Formatting uses the current culture: Represent(3.14159f, 2) gives "3.14", or "3,14"
        // where comma is the decimal separator.
        string fmt = "{0:F" + decimals + "}";
        string s = String.Format(fmt, val);

        return s;
    }

    public static string ToHex(int num, int size)
    {
        // size is a minimum digit count. Negative numbers print as two's complement, so ToHex(-1,
        // 2) gives "FFFFFFFF".
        return num.ToString("X" + size);
    }

    /// <summary>
    /// parse an integer in the form: 0x12345678 and #AABBCCDD - 0x80000000 to 0xFFFFFFFF
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static int ParseInt(string str)
    {
        int value;

        // Parsing through long and masking to 32 bits lets values above int.MaxValue wrap:
        // "#FFFFFFFF" gives -1 and "0x80000000" gives int.MinValue. Null input throws, and so does
        // text that does not parse.
        if (str.StartsWith("#"))
        {
            value = (int)(Convert.ToInt64(str.Substring(1), 16) & 0xFFFFFFFF);
        }
        else if (str.StartsWith("0x"))
        {
            value = (int)(Convert.ToInt64(str.Substring(2), 16) & 0xFFFFFFFF);
        }
        else
        {
            // Decimal text outside the int range is truncated to its low 32 bits by the cast.
            value = (int)(long.Parse(str));
        }

        return value;
    }

    /// <summary>
    /// return character answering to KeyUp: only ascii A-Z, a-z
    /// otherwise, just return the unaltered integer so that system keys can be used
    /// </summary>
    /// <param name="keyArgs"></param>
    /// <returns></returns>
    public static int ToAscii(System.Windows.Forms.KeyEventArgs keyArgs)
    {
        // KeyCode rather than KeyValue: under Mono KeyValue also carries the modifier bits, so
        // Shift alone would give 65552 and be typed as a character.
        int c = (int)keyArgs.KeyCode;

        // With Shift held, the key code is returned unchanged, which is the upper-case letter for
        // A-Z.
        if (keyArgs.Shift)
        {
            c = (int)keyArgs.KeyCode;
        }
        else if (c > 32 && c < 127)
        {
            // Setting bit 0x20 turns key code 65 ('A') into 97 ('a'). Every other code from 33 to
            // 126 also gets this bit set.
            c = (int)keyArgs.KeyCode | ('a' - 'A');
        }

        return c;
    }

    public static bool IsNullOrEmpty<T>(T value) where T : class, IList
    {
        return value == null || value.Count == 0;
    }

    public static bool IsNullOrEmpty<T>(IList<T> value)
    {
        return value == null || value.Count == 0;
    }

    public static DateTime UniqueDateTime
    {
        get
        {
            // Locking on the type serialises all callers in the process.
            lock (typeof(Utils))
            {
                DateTime now = DateTime.Now;

                // Guarantees each value is strictly later than the previous one. Calls within the
                // same clock tick advance by 1 ms, so a burst of 5 calls returns last+1 through
                // last+5 ms.
                if (now <= last)
                {
                    now = last.AddMilliseconds(1);
                }

                last = now;

                return now;
            }
        }
    }

    public static bool IsWindows7OrAbove
    {
        get
        {
            return isWindows7OrAbove;
        }
    }

    private static Random random = null;
    private static DateTime last = DateTime.Now;

    /// <summary>
    /// True for any OS major version above 5, read once at type load.
    /// </summary>
    private static readonly bool isWindows7OrAbove =
        Environment.OSVersion.Version.Major > 5;
}

#endregion Utils
}
