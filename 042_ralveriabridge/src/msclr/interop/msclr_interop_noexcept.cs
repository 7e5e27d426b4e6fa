/*
 * Native memory given to native code is tied to managed objects that release it when disposed or
 * finalized. UnicodeStringMarshaler copies a string into unmanaged UTF-16 memory and writes the
 * address into the caller's pointer. NativePointerHolder passes its stored pointer to Module1.hnj
 * when released. Both derive from context_node_base. marshal_context keeps nodes in a list and,
 * when disposed, disposes each node that implements IDisposable. A pointer produced by a node
 * stays valid only until that node is disposed or finalized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	#region context_node_base
	/// <summary>
	/// Implements the class msclr::interop::context_node_base (from header msclr/interop/marshal_context.h).
	/// </summary>
	internal class context_node_base
	{
		public static bool _Needs_Context = true;

		public context_node_base()
		{
		}
	}
	#endregion // context_node_base

	#region NativePointerHolder
	/// <summary>
	/// Context node that owns a native pointer and releases it when disposed or finalized.
	/// </summary>
	internal unsafe class NativePointerHolder
		: msclr.interop.context_node_base, IDisposable
	{
		private sbyte* _ptr;

		~NativePointerHolder()
		{
			Dispose(false);
		}

		private void DestroyPointer()
		{
			// Dispose(true) and the finalizer both reach this call, and Dispose() then suppresses
			// finalization so the finalizer does not pass the pointer a second time.
			Module1.hnj((void*)_ptr);
			GC.KeepAlive(this);
		}

		private void FinalizePointer()
		{
			Module1.hnj((void*)_ptr);
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DestroyPointer();
			}
			else
			{
				FinalizePointer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	#endregion // NativePointerHolder

	#region UnicodeStringMarshaler
	/// <summary>
	/// Context node that copies a managed string into native UTF-16 memory and frees it when disposed or finalized.
	/// </summary>
	internal class UnicodeStringMarshaler
		: msclr.interop.context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
		{
			// StringToHGlobalUni returns IntPtr.Zero for a null string, so the caller then
			// receives a null char pointer and FreeString skips the free.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
			GC.KeepAlive(this);
		}

		~UnicodeStringMarshaler()
		{
			Dispose(false);
		}

		private void Release()
		{
			FreeString();
		}

		private void FreeString()
		{
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
			}
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Release();
			}
			else
			{
				FreeString();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	#endregion // UnicodeStringMarshaler

	#region marshal_context
	/// <summary>
	/// Implements the class msclr::interop::marshal_context (from header msclr/interop/marshal_context.h).
	/// </summary>
	internal class marshal_context
		: IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void CleanUp()
		{
			// Nodes are disposed from first to last, and entries that do not implement IDisposable
			// are left alone.
			foreach (object node in _clean_up_list)
			{
				IDisposable disposable = node as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The class has no finalizer, so the false branch does nothing and undisposed nodes rely
		/// on their own finalizers.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	#endregion // marshal_context
}// msclr::interop
