// Stand-in for Windows.Foundation (WinRT): a plain stand-in with the event handler type and the
// memory buffer reference whose bytes are reached through the caller's IMemoryBufferByteAccess.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IMemoryBufferReference : IDisposable
    {
        uint Capacity { get; }
    }

    /// <summary>
    /// A pinned byte array. Callers reach the bytes by casting to their own COM interface with a
    /// GetBuffer(out byte*, out uint) method, which on Windows is a COM query: here the cast is
    /// answered at run time with an implementation of that interface made for it.
    /// </summary>
    internal sealed class MemoryBufferReference : IMemoryBufferReference, IDynamicInterfaceCastable
    {
        private GCHandle _handle;
        private readonly uint _capacity;

        internal MemoryBufferReference(byte[] data)
        {
            _handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            _capacity = (uint)data.Length;
        }

        public uint Capacity => _capacity;

        public static unsafe void GetBuffer(object self, out byte* buffer, out uint capacity)
        {
            var reference = (MemoryBufferReference)self;
            buffer = (byte*)reference._handle.AddrOfPinnedObject();
            capacity = reference._capacity;
        }

        public void Dispose()
        {
            if (_handle.IsAllocated) _handle.Free();
        }

        private static MethodInfo ByteAccessMethod(Type type) =>
            type.IsInterface && type.Name == "IMemoryBufferByteAccess" ? type.GetMethod("GetBuffer") : null;

        public bool IsInterfaceImplemented(RuntimeTypeHandle interfaceType, bool throwIfNotImplemented) =>
            ByteAccessMethod(Type.GetTypeFromHandle(interfaceType)) != null
            || (throwIfNotImplemented ? throw new InvalidCastException() : false);

        private static readonly ConcurrentDictionary<Type, RuntimeTypeHandle> Implementations = new ConcurrentDictionary<Type, RuntimeTypeHandle>();

        public RuntimeTypeHandle GetInterfaceImplementation(RuntimeTypeHandle interfaceType) =>
            Implementations.GetOrAdd(Type.GetTypeFromHandle(interfaceType), Implement);

        private static RuntimeTypeHandle Implement(Type target)
        {
            var method = ByteAccessMethod(target);
            // The caller's interface and this class are internal to their assemblies.
            var access = new[] { target.Assembly, typeof(MemoryBufferReference).Assembly }.Select(assembly => new CustomAttributeBuilder(
                typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }), new object[] { assembly.GetName().Name }));
            var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("MemoryBufferByteAccess"), AssemblyBuilderAccess.Run, access)
                .DefineDynamicModule("MemoryBufferByteAccess");
            var type = module.DefineType("MemoryBufferByteAccess", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract,
                null, new[] { target });
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(DynamicInterfaceCastableImplementationAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            var implementation = type.DefineMethod(method.Name,
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                typeof(void), method.GetParameters().Select(parameter => parameter.ParameterType).ToArray());
            var il = implementation.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, typeof(MemoryBufferReference).GetMethod(nameof(GetBuffer)));
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(implementation, method);
            return type.CreateType().TypeHandle;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets a generated assembly implement another assembly's internal interface.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        public string AssemblyName { get; }
    }
}
