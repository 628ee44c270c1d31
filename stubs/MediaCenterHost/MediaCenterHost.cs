// Stand-in for Windows Media Center's part in starting an add-in: it loads the add-in assembly,
// creates the entry point class, calls IAddInModule.Initialize and IAddInEntryPoint.Launch, runs
// the application thread until the experience closes, and then calls IAddInModule.Uninitialize.
// Nothing is rendered; the page session and the host print what would be shown.
// Usage: MediaCenterHost.exe <add-in assembly> <entry point class> [<context>]
// While it runs, each line on standard input does what a person or the markup would:
//   back              the Back button (the page's markup calls Experience.History.Back)
//   dialog <result>   the button the next dialog is answered with (a DialogResult name or number)
//   keyboard <text>   the text typed on the next on-screen keyboard
//   install <bool>    whether the next application install succeeds
//   print <path>      shows a value the markup binds, a property path from the experience
//                     (Context first is the shown page's Context, Name[i] an item of a list, and
//                     the full name of one of the add-in's classes first creates one)
//   set <path> <value>                  sets a property, as an edit bound to it does
//   call <path>.<Method> [argument ...] calls a method and prints what it returns; an argument
//                     @<path> is the object at that path, any other converts to the parameter's type
//   wait <path> <v>   waits until that value reads v
//   remote <code> <device name>   a remote control button (HID code, hex) pressed on a device
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace Dalrania.Stubs
{
    public static class MediaCenterHost
    {
        public static object EntryPoint { get; private set; }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: MediaCenterHost.exe <add-in assembly> <entry point class> [<context>]");
                return 2;
            }
            Application.DeferredInvoke(delegate
            {
                Launch(args[0], args[1], args.Length > 2 ? args[2] : null);
                new Thread(ReadCommands) { IsBackground = true }.Start();
            }, TimeSpan.Zero);
            Application.Run();
            // Media Center unloads the add-in once its experience has closed. Mono's X11 driver
            // cannot destroy the handle of a NativeWindow that is no Control (it casts it to one),
            // so what that throws is printed as the commands' errors are.
            try { if (EntryPoint != null) ((IAddInModule)EntryPoint).Uninitialize(); }
            catch (Exception x) { Console.WriteLine("ERROR: " + x.GetBaseException().Message); }
            Console.WriteLine("EXIT");
            return 0;
        }

        /// <summary>Starts an entry point on an application thread of its own, for callers in this process.</summary>
        public static object Start(string assemblyPath, string className, string context)
        {
            new Thread(Application.Run) { IsBackground = true }.Start();
            return OnApplicationThread(() => Launch(assemblyPath, className, context));
        }

        private static object Launch(string assemblyPath, string className, string context)
        {
            // Media Center runs in its own folder, where the compiler also finds the framework's
            // assemblies by file name.
            assemblyPath = Path.GetFullPath(assemblyPath);
            System.Environment.CurrentDirectory = Path.GetDirectoryName(typeof(MediaCenterHost).Assembly.Location);
            Dictionary<string, object> entryPointInfo = new Dictionary<string, object>();
            if (context != null) entryPointInfo["Context"] = context;
            object entryPoint = Assembly.LoadFrom(assemblyPath).CreateInstance(className, false);
            EntryPoint = entryPoint;
            AddInHost host = new AddInHost(entryPointInfo);
            ((IAddInModule)entryPoint).Initialize(new Dictionary<string, object>(), entryPointInfo);
            ((IAddInEntryPoint)entryPoint).Launch(host);
            Console.WriteLine("LAUNCHED: " + className + (context == null ? "" : " " + context));
            return entryPoint;
        }

        public static T OnApplicationThread<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Application.DeferredInvoke(delegate
                {
                    try { result = function(); }
                    catch (Exception x) { error = x; }
                    done.Set();
                }, TimeSpan.Zero);
                done.WaitOne();
            }
            if (error != null) throw new TargetInvocationException(error);
            return result;
        }

        /// <summary>
        /// Reads a property path from the entry point, reaching members markup may reach. A path
        /// may start with Context, the shown page's "Context" property, or with the full name of
        /// one of the add-in's classes, which creates one as a page's markup does; Name[i] is an
        /// item of a list.
        /// </summary>
        public static object Read(string path)
        {
            object value = EntryPoint;
            string[] names = path.Length == 0 ? new string[0] : path.Split('.');
            int start = 0;
            if (names.Length > 0 && names[0] == "Context")
            {
                lock (PageSession.Current.Pages) value = PageSession.Current.Pages.Last().UIProperties["Context"];
                start = 1;
            }
            for (int count = names.Length; start == 0 && count > 1; count--)
            {
                Type created = EntryPoint.GetType().Assembly.GetType(string.Join(".", names, 0, count));
                if (created == null) continue;
                value = Activator.CreateInstance(created, true);
                start = count;
            }
            for (int i = start; i < names.Length; i++)
            {
                if (value == null) return null;
                string[] parts = names[i].TrimEnd(']').Split('[');
                value = Property(value, parts[0]).GetValue(value, null);
                if (parts.Length < 2) continue;
                int index = int.Parse(parts[1]);
                value = value is IList ? ((IList)value)[index] : value.GetType().GetProperty("Item", new[] { typeof(int) }).GetValue(value, new object[] { index });
            }
            return value;
        }

        private static PropertyInfo Property(object value, string name)
        {
            PropertyInfo property = null;
            for (Type type = value.GetType(); property == null && type != null; type = type.BaseType)
                property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (property == null) throw new ArgumentException("No property " + name + " on " + value.GetType().Name);
            return property;
        }

        /// <summary>A word typed for a value of the given type: a number, a name of the enum, text.</summary>
        private static object FromWord(string word, Type type)
        {
            if (word.StartsWith("@")) return Read(word.Substring(1));
            if (type.IsEnum) return Enum.Parse(type, word, true);
            return type == typeof(object) ? word : System.Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Sets the property at the end of a path, as markup bound to it does.</summary>
        public static void Set(string path, string word)
        {
            int dot = path.LastIndexOf('.');
            object target = Read(dot < 0 ? "" : path.Substring(0, dot));
            PropertyInfo property = Property(target, path.Substring(dot + 1));
            property.GetSetMethod(true).Invoke(target, new[] { FromWord(word, property.PropertyType) });
        }

        /// <summary>Calls the method at the end of a path with the words given, as markup does.</summary>
        public static object Call(string path, string[] words)
        {
            int dot = path.LastIndexOf('.');
            object target = Read(dot < 0 ? "" : path.Substring(0, dot));
            string name = path.Substring(dot + 1);
            MethodInfo method = null;
            for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(candidate => candidate.Name == name && candidate.GetParameters().Length == words.Length);
            if (method == null) throw new ArgumentException("No method " + name + " with " + words.Length + " arguments on " + target.GetType().Name);
            ParameterInfo[] parameters = method.GetParameters();
            return method.Invoke(target, words.Select((word, i) => FromWord(word, parameters[i].ParameterType)).ToArray());
        }

        public static string Show(object value)
        {
            if (value is string || !(value is IEnumerable)) return value == null ? "null" : value.ToString();
            List<string> items = new List<string>();
            foreach (object item in (IEnumerable)value)
            {
                PropertyInfo name = item == null ? null : item.GetType().GetProperty("Name") ?? item.GetType().GetProperty("Title") ?? item.GetType().GetProperty("Description");
                items.Add(name == null ? Convert.ToString(item) : Convert.ToString(name.GetValue(item, null)));
            }
            return "[" + string.Join(", ", items.ToArray()) + "]";
        }

        private delegate void SetInput(byte[] data, int size, string deviceName);
        private delegate IntPtr GetTarget();

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr library, string name);

        /// <summary>
        /// A function of the User32 stand-in, from the copy that the experience's KeystrokeParser
        /// loaded beside Dalrania.MediaCenter.UI.dll, so both see the same device.
        /// </summary>
        private static T User32Stub<T>(string name)
        {
            string folder = Path.GetDirectoryName(AppDomain.CurrentDomain.GetAssemblies().First(assembly => assembly.GetName().Name == "Dalrania.MediaCenter.UI").Location);
            IntPtr library = dlopen(Path.Combine(folder, "libUser32Stub.so"), 2);
            return (T)(object)Marshal.GetDelegateForFunctionPointer(dlsym(library, name), typeof(T));
        }

        /// <summary>
        /// A button press as a HID device sends it: the raw input (header of type HID with a handle
        /// for the device, then the report with the button code) goes to the User32 stand-in, and
        /// WM_INPUT to the window that registered for raw input, through WinForms. Call it on the
        /// application thread, which owns that window.
        /// </summary>
        public static void PressButton(ushort button, string deviceName)
        {
            int header = 8 + 2 * IntPtr.Size;
            byte[] input = new byte[header + 11];
            BitConverter.GetBytes(2).CopyTo(input, 0);
            BitConverter.GetBytes(input.Length).CopyTo(input, 4);
            byte[] device = IntPtr.Size == 8 ? BitConverter.GetBytes((long)(deviceName.GetHashCode() & 0x7fffffff) + 1) : BitConverter.GetBytes((deviceName.GetHashCode() & 0x7fffffff) + 1);
            device.CopyTo(input, 8);
            BitConverter.GetBytes(3).CopyTo(input, header);
            BitConverter.GetBytes(1).CopyTo(input, header + 4);
            input[header + 9] = (byte)(button & 0xff);
            input[header + 10] = (byte)(button >> 8);
            User32Stub<SetInput>("User32Stub_SetInput")(input, input.Length, deviceName);
            MethodInfo send = typeof(System.Windows.Forms.NativeWindow).Assembly.GetType("System.Windows.Forms.XplatUI")
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(method => method.Name == "SendMessage" && method.GetParameters().Length == 4 && method.GetParameters()[1].ParameterType.IsEnum);
            send.Invoke(null, new object[] { User32Stub<GetTarget>("User32Stub_GetTarget")(), Enum.ToObject(send.GetParameters()[1].ParameterType, 0x00FF), IntPtr.Zero, new IntPtr(1) });
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string argument = words.Length > 1 ? words[1] : "";
                try
                {
                    MediaCenterEnvironment environment = AddInHost.Current.MediaCenterEnvironment;
                    switch (words[0])
                    {
                        case "back":
                            OnApplicationThread(() => { object history = Read("History"); return history.GetType().GetMethod("Back").Invoke(history, null); });
                            break;
                        case "dialog":
                            lock (environment.DialogAnswers) environment.DialogAnswers.Enqueue((DialogResult)Enum.Parse(typeof(DialogResult), argument, true));
                            break;
                        case "keyboard":
                            lock (environment.KeyboardAnswers) environment.KeyboardAnswers.Enqueue(argument);
                            break;
                        case "install":
                            AddInHost.Current.ApplicationContext.InstallAnswers.Enqueue(bool.Parse(argument));
                            break;
                        case "print":
                            Console.WriteLine(argument + " = " + OnApplicationThread(() => Show(Read(argument))));
                            break;
                        case "set":
                            string[] assignment = argument.Split(new[] { ' ' }, 2);
                            OnApplicationThread(() => { Set(assignment[0], assignment.Length > 1 ? assignment[1] : ""); return 0; });
                            break;
                        case "call":
                            string[] call = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            object result = OnApplicationThread(() => Call(call[0], call.Skip(1).ToArray()));
                            if (result != null) Console.WriteLine(call[0] + " = " + OnApplicationThread(() => Show(result)));
                            break;
                        case "wait":
                            string[] parts = argument.Split(new[] { ' ' }, 2);
                            DateTime end = DateTime.UtcNow.AddSeconds(60);
                            while (OnApplicationThread(() => Show(Read(parts[0]))) != parts[1] && DateTime.UtcNow < end)
                                Thread.Sleep(50);
                            Console.WriteLine(parts[0] + " = " + OnApplicationThread(() => Show(Read(parts[0]))));
                            break;
                        case "remote":
                            string[] press = argument.Split(new[] { ' ' }, 2);
                            OnApplicationThread(() => { PressButton(Convert.ToUInt16(press[0], 16), press[1]); return 0; });
                            break;
                        case "":
                            break;
                        default:
                            Console.WriteLine("unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception x)
                {
                    Console.WriteLine("ERROR: " + x.GetBaseException().Message);
                }
            }
        }
    }
}
