// Stand-in for the part of the .NET Framework that Mono leaves out: Mono 6.8 never raises
// SerialPort.DataReceived (its internal OnDataReceived exists, but nothing calls it). This pump
// finds the SerialPort objects that the program's own objects hold, by walking their fields from
// the roots it is given, and every ~10 ms raises DataReceived on each open port with bytes
// waiting. On Windows the framework raises the event itself and none of this is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SerialEvents
{
    public sealed class SerialEventPump : IDisposable
    {
        private const BindingFlags Fields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod(
            "OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null,
            new[] { typeof(SerialDataReceivedEventArgs) }, null);
        private static readonly ConstructorInfo EventArgs = typeof(SerialDataReceivedEventArgs).GetConstructor(
            BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);

        private readonly Func<IEnumerable> roots;
        private readonly Thread thread;
        private volatile bool running = true;

        /// <param name="roots">Called on every round, so roots may come and go (open forms).</param>
        public SerialEventPump(Func<IEnumerable> roots)
        {
            this.roots = roots;
            thread = new Thread(Run) { IsBackground = true, Name = "SerialEventPump" };
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            if (Thread.CurrentThread != thread)
                thread.Join();
        }

        private void Run()
        {
            object chars = EventArgs.Invoke(new object[] { SerialData.Chars });
            while (running)
            {
                foreach (SerialPort port in FindPorts())
                {
                    try
                    {
                        if (port.IsOpen && port.BytesToRead > 0)
                            OnDataReceived.Invoke(port, new[] { chars });
                    }
                    catch (Exception)
                    {
                        // The port closed under us; the next round looks again.
                    }
                }
                Thread.Sleep(10);
            }
        }

        private List<SerialPort> FindPorts()
        {
            var ports = new List<SerialPort>();
            var seen = new HashSet<object>(new ReferenceComparer());
            var pending = new Stack<object>();
            var own = new HashSet<Assembly>();
            foreach (object root in SafeRoots())
            {
                own.Add(root.GetType().Assembly);
                pending.Push(root);
            }
            while (pending.Count > 0)
            {
                object item = pending.Pop();
                if (!seen.Add(item))
                    continue;
                for (Type type = item.GetType(); type != null && own.Contains(type.Assembly); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(Fields))
                    {
                        object value = field.GetValue(item);
                        if (value is SerialPort port)
                            ports.Add(port);
                        else if (value != null && own.Contains(value.GetType().Assembly))
                            pending.Push(value);
                    }
                }
            }
            return ports;
        }

        private List<object> SafeRoots()
        {
            var list = new List<object>();
            try
            {
                foreach (object root in roots())
                    list.Add(root);
            }
            catch (InvalidOperationException)
            {
                // The collection changed while being read (a form opened or closed).
            }
            return list;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
