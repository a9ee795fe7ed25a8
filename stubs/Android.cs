// Stand-in for the phone's Android side behind Unity's AndroidJavaClass / AndroidJavaObject (not
// Unity's code): an object keeps its Java class, constructor arguments and builder calls; a void
// call prints its target and arguments. The few answers the game reads are worked out here: a
// file's existence, the gallery (persistentDataPath/gallery) and the native preferences
// (persistentDataPath/preferences, key=value lines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        readonly object[] args;
        readonly List<string> calls = new List<string>();

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        public void Call(string methodName, params object[] args) => Console.WriteLine($"{this}.{methodName}({string.Join(", ", args)})");

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "exists") return (T)(object)File.Exists((string)this.args[0]);
            if (methodName == "getContentResolver") return (T)(object)new AndroidJavaObject("android.content.ContentResolver");
            calls.Add($".{methodName}({string.Join(", ", args)})");
            return (T)(object)this;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "insertImage":
                    var picture = Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "gallery")).FullName, args[2] + ".png");
                    File.WriteAllBytes(picture, (byte[])((AndroidJavaObject)args[1]).args[0]);
                    return (T)(object)new Uri(picture).AbsoluteUri;
                case "getVar":
                    var file = Path.Combine(Application.persistentDataPath, "preferences");
                    var line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(args[1] + "=")) : null;
                    return (T)(object)line?.Substring(line.IndexOf('=') + 1);
                default:
                    return (T)(object)new AndroidJavaObject(className + "." + methodName, args);
            }
        }

        public T GetStatic<T>(string fieldName) =>
            (T)(typeof(T) == typeof(string) ? fieldName : (object)new AndroidJavaObject(className + "." + fieldName));

        public void Dispose() { }

        public override string ToString() => className + (args.Length > 0 ? $"({string.Join(", ", args)})" : "") + string.Concat(calls);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
