// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices (result buffers, host services) and EditorInput,
// with one empty type for each namespace that the plug-in only imports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LispDataType
    {
        Text = 5005,
        Nil = 5019
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value = null)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();
        private GCHandle _handle;

        public ResultBuffer(params TypedValue[] values)
        {
            _values.AddRange(values);
        }

        public void Add(TypedValue value) => _values.Add(value);

        public TypedValue[] AsArray() => _values.ToArray();

        /// <summary>The buffer as AutoCAD's native functions take it; Create gives the same buffer back.</summary>
        public IntPtr UnmanagedObject
        {
            get
            {
                // Unlike AutoCAD, where this points to a native resbuf chain, the pointer is a GC
                // handle to this managed object, and Create ignores autoDelete and returns that
                // same instance.
                if (!_handle.IsAllocated)
                {
                    _handle = GCHandle.Alloc(this);
                }
                return GCHandle.ToIntPtr(_handle);
            }
        }

        public static ResultBuffer Create(IntPtr unmanagedPointer, bool autoDelete) => (ResultBuffer)GCHandle.FromIntPtr(unmanagedPointer).Target;

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);

        IEnumerator<TypedValue> IEnumerable<TypedValue>.GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();

        /// <summary>
        /// Nothing is freed here, unlike AutoCAD's buffer, which releases its native memory.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => "(" + string.Concat(_values.Select(v => v.ToString())) + ")";
    }

    public class ResultBufferEnumerator : IEnumerator<TypedValue>
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            _values = values;
        }

        public TypedValue Current => _values[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _values.Count;

        public void Reset() => _index = -1;

        public void Dispose()
        {
        }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        /// <summary>
        /// This stub returns a fixed key, whatever AutoCAD release is installed.
        /// </summary>
        public string MachineRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R25.0\ACAD-8101:409";
    }

    public class Entity
    {
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK = 5100
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public class Color
    {
    }
}

namespace Autodesk.AutoCAD.Interop
{
    public interface IAcadApplication
    {
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    public interface IAcadObject
    {
    }
}
