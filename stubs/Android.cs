// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): a small device
// that answers the few Java classes and methods the game names, switch by switch; anything else throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>What a failed Java call throws (a missing class or method, or a Java exception).</summary>
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// A Java object (or, as AndroidJavaClass, a Java class). It knows its Java class name, a text for
    /// toString, its fields and, for an Intent, its type, flags and extras.
    /// </summary>
    public class AndroidJavaObject
    {
        private const string ACTION_CHOOSER = "android.intent.action.CHOOSER";
        private const string EXTRA_INTENT = "android.intent.extra.INTENT";
        private const string EXTRA_TITLE = "android.intent.extra.TITLE";

        private readonly string javaClass;
        private readonly bool isClass;
        private string text;
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        // Intent only: type, flags and extras in the order they were put.
        private string intentType;
        private int intentFlags;
        private readonly List<KeyValuePair<string, object>> extras = new List<KeyValuePair<string, object>>();

        /// <summary>new AndroidJavaObject("android.content.Intent", action) or ("java.io.File", path).</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            javaClass = className;
            // Only Intent and File objects can be constructed in this stub; any other class throws
            // NoSuchMethodError, whereas Unity's AndroidJavaObject constructs any Java class found
            // on the device.
            switch (className)
            {
                case "android.content.Intent":
                    fields["action"] = args.Length > 0 ? text_of(args[0]) : null;
                    text = null;
                    break;
                case "java.io.File":
                    if (args.Length < 1 || args[0] == null)
                    {
                        throw new AndroidJavaException("java.lang.NullPointerException: File path is null");
                    }
                    text = text_of(args[0]);
                    break;
                default:
                    throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor for " + className);
            }
        }

        /// <summary>The class side (statics) of a Java class; AndroidJavaClass uses this.</summary>
        protected AndroidJavaObject(string className, bool asClass)
        {
            // The class side knows only these six classes and throws ClassNotFoundException for
            // any other, unlike Unity, which loads whatever class the device has.
            switch (className)
            {
                case "com.unity3d.player.UnityPlayer":
                case "android.content.Context":
                case "android.content.res.Configuration":
                case "android.content.Intent":
                case "android.support.v4.content.FileProvider":
                case "android.text.Html":
                    break;
                default:
                    throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            javaClass = className;
            isClass = asClass;
            text = "class " + className;
        }

        // An object the device itself makes (activity, URI, string...), not built from a game call.
        private AndroidJavaObject(string className, string toStringText, bool asClass)
        {
            javaClass = className;
            text = toStringText;
            isClass = asClass;
        }

        private static AndroidJavaObject made(string className, string toStringText)
        {
            return new AndroidJavaObject(className, toStringText, false);
        }

        public void Call(string methodName, params object[] args)
        {
            invoke(methodName, args, false);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return convert<T>(invoke(methodName, args, false));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return convert<T>(invoke(methodName, args, true));
        }

        public T Get<T>(string fieldName)
        {
            object value;
            if (isClass || !fields.TryGetValue(fieldName, out value))
            {
                throw noSuchField(fieldName);
            }
            return convert<T>(value);
        }

        public T GetStatic<T>(string fieldName)
        {
            // Only these three static fields answer; Unity reads any static field of the class.
            switch (javaClass + "." + fieldName)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return convert<T>(made("com.unity3d.player.UnityPlayerActivity", "com.unity3d.player.UnityPlayerActivity"));
                case "android.content.Context.UI_MODE_SERVICE":
                    return convert<T>("uimode");
                case "android.content.res.Configuration.UI_MODE_TYPE_TELEVISION":
                    return convert<T>(4);
                default:
                    throw noSuchField(fieldName);
            }
        }

        /// <summary>Like Unity's bridge, the text is the Java object's toString.</summary>
        public override string ToString()
        {
            return javaToString();
        }

        private object invoke(string method, object[] args, bool isStatic)
        {
            if (args == null)
            {
                args = new object[] { null };
            }
            if (method == "toString" && !isStatic && args.Length == 0)
            {
                return javaToString();
            }
            // A class object answers only static calls; an instance answers both, as in Java.
            switch ((isStatic ? "static " : isClass ? "class " : "") + javaClass + "." + method + "/" + args.Length)
            {
                case "com.unity3d.player.UnityPlayerActivity.getApplicationInfo/0":
                    // The application's dataDir is Host.DataFolder, not a real app directory.
                    AndroidJavaObject info = made("android.content.pm.ApplicationInfo", "ApplicationInfo{" + Host.DataFolder + "}");
                    info.fields["dataDir"] = Host.DataFolder;
                    return info;
                case "com.unity3d.player.UnityPlayerActivity.getSystemService/1":
                    // Like Android, an unknown service name gives null.
                    return text_of(args[0]) == "uimode" ? made("android.app.UiModeManager", "android.app.UiModeManager") : null;
                case "com.unity3d.player.UnityPlayerActivity.startActivity/1":
                    // Unlike Android, startActivity launches nothing here; it prints the intent
                    // through Host.Print.
                    Host.Print("Android startActivity: " + describe(intentArg(args[0])));
                    return null;
                case "android.app.UiModeManager.getCurrentModeType/0":
                    // The UI mode follows Host.Television, not a device.
                    return Host.Television ? 4 : 1;
                case "android.content.Intent.setType/1":
                    intentType = text_of(args[0]);
                    return this;
                case "android.content.Intent.putExtra/2":
                    putExtra(text_of(args[0]), args[1]);
                    return this;
                case "android.content.Intent.addFlags/1":
                    intentFlags |= (int)args[0];
                    return this;
                case "static android.content.Intent.createChooser/2":
                    AndroidJavaObject chooser = new AndroidJavaObject("android.content.Intent", ACTION_CHOOSER);
                    chooser.putExtra(EXTRA_INTENT, intentArg(args[0]));
                    chooser.putExtra(EXTRA_TITLE, text_of(args[1]));
                    return chooser;
                case "static android.support.v4.content.FileProvider.getUriForFile/3":
                    return uriForFile(text_of(args[1]), text_of(args[2]));
                case "static android.text.Html.fromHtml/1":
                    return made("android.text.SpannableString", fromHtml(text_of(args[0])));
                default:
                    throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + method + " with " + args.Length
                        + " argument(s) in " + javaClass);
            }
        }

        private void putExtra(string name, object value)
        {
            // Only strings, string arrays, Java objects and null are accepted; Android's Intent
            // also has putExtra overloads for numbers, booleans and more, which throw here.
            if (!(value is string || value is string[] || value is AndroidJavaObject || value == null))
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no putExtra for a " + value.GetType().Name);
            }
            extras.RemoveAll(e => e.Key == name);
            extras.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>content://AUTHORITY/PATH, PATH being the file's path under DataFolder/files.</summary>
        private static AndroidJavaObject uriForFile(string authority, string filePath)
        {
            // Only files under DataFolder/files are accepted, and the relative path goes straight
            // after the authority; the real FileProvider maps paths through the provider's
            // configured path names instead.
            string root = Path.GetFullPath(Path.Combine(Host.DataFolder ?? "", "files")).TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(filePath);
            if (string.IsNullOrEmpty(Host.DataFolder) || !full.StartsWith(root, StringComparison.Ordinal))
            {
                throw new AndroidJavaException("java.lang.IllegalArgumentException: " + filePath + " is not under the shared folder " + root);
            }
            string relative = full.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
            return made("android.net.Uri", "content://" + authority + "/" + relative);
        }

        /// <summary>The text of an HTML string: line breaks and paragraph ends become new lines, other tags go, entities are decoded.</summary>
        private static string fromHtml(string html)
        {
            if (html == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: fromHtml of null");
            }
            // Only line breaks and paragraph ends survive as new lines and every other tag is
            // dropped, so the result is plain text without the styling spans Android's fromHtml
            // keeps.
            string s = Regex.Replace(html, @"<\s*br\s*/?\s*>|<\s*/\s*p\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", "");
            return WebUtility.HtmlDecode(s);
        }

        private string javaToString()
        {
            if (text != null)
            {
                return text;
            }
            return describe(this);
        }

        /// <summary>
        /// Intent { act=ACTION typ=TYPE flg=0xN extras={NAME="text", NAME=["a", "b"], NAME=content://...} };
        /// a chooser is written as: chooser "TITLE" -> (its target intent).
        /// </summary>
        private static string describe(AndroidJavaObject intent)
        {
            object action;
            intent.fields.TryGetValue("action", out action);
            if ((string)action == ACTION_CHOOSER)
            {
                object target = intent.extra(EXTRA_INTENT);
                return "chooser " + quote(intent.extra(EXTRA_TITLE) as string) + " -> "
                    + (target is AndroidJavaObject ? describe((AndroidJavaObject)target) : "(no intent)");
            }
            StringBuilder sb = new StringBuilder("Intent { act=" + action);
            if (intent.intentType != null)
            {
                sb.Append(" typ=").Append(intent.intentType);
            }
            if (intent.intentFlags != 0)
            {
                sb.Append(" flg=0x").Append(intent.intentFlags.ToString("x"));
            }
            if (intent.extras.Count > 0)
            {
                sb.Append(" extras={");
                for (int i = 0; i < intent.extras.Count; i++)
                {
                    sb.Append(i > 0 ? ", " : "").Append(intent.extras[i].Key).Append('=').Append(extraText(intent.extras[i].Value));
                }
                sb.Append('}');
            }
            return sb.Append(" }").ToString();
        }

        private static string extraText(object value)
        {
            if (value is string[])
            {
                string[] arr = (string[])value;
                return "[" + string.Join(", ", Array.ConvertAll(arr, quote)) + "]";
            }
            AndroidJavaObject obj = value as AndroidJavaObject;
            if (obj != null && obj.javaClass == "android.text.SpannableString")
            {
                return quote(obj.text);
            }
            return value is string ? quote((string)value) : value == null ? "null" : value.ToString();
        }

        private static string quote(string s)
        {
            // New lines are written as \n so a started intent prints as one line.
            return s == null ? "null" : "\"" + s.Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        private object extra(string name)
        {
            foreach (KeyValuePair<string, object> e in extras)
            {
                if (e.Key == name)
                {
                    return e.Value;
                }
            }
            return null;
        }

        private static AndroidJavaObject intentArg(object arg)
        {
            AndroidJavaObject intent = arg as AndroidJavaObject;
            if (intent == null || intent.isClass || intent.javaClass != "android.content.Intent")
            {
                throw new AndroidJavaException("java.lang.IllegalArgumentException: not an Intent: " + arg);
            }
            return intent;
        }

        /// <summary>A Java string argument: a C# string or a java.lang.String object.</summary>
        private static string text_of(object arg)
        {
            if (arg == null || arg is string)
            {
                return (string)arg;
            }
            AndroidJavaObject obj = arg as AndroidJavaObject;
            if (obj != null && !obj.isClass)
            {
                return obj.javaToString();
            }
            throw new AndroidJavaException("java.lang.IllegalArgumentException: expected a String, got " + arg);
        }

        /// <summary>Hands a Java value back as T: a string can be asked for as an AndroidJavaObject (java.lang.String) and back.</summary>
        private static T convert<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(AndroidJavaObject) && value is string)
            {
                return (T)(object)made("java.lang.String", (string)value);
            }
            if (typeof(T) == typeof(string) && value is AndroidJavaObject)
            {
                return (T)(object)((AndroidJavaObject)value).javaToString();
            }
            if (value is T)
            {
                return (T)value;
            }
            throw new AndroidJavaException("java.lang.ClassCastException: " + value.GetType().Name + " is not a " + typeof(T).Name);
        }

        private AndroidJavaException noSuchField(string fieldName)
        {
            return new AndroidJavaException("java.lang.NoSuchFieldError: no field " + fieldName + " in " + javaClass);
        }
    }

    /// <summary>A Java class: its static fields and static methods.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
