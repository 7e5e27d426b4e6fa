/*
 * Reports a hard delete: whether garbage collection is required, the lists of deleted and skipped
 * node ids, and an ErrorInfo, all fixed at construction.
 */
using System;
using System.Runtime.InteropServices;

namespace ralveria_bridge
{
	[Serializable()]
	public class HardDeleteRes
	{
/* private data members */
		private bool @_garbageCollectorRequired;
		private System.Collections.Generic.List<string> @_deletedNodes;
		private System.Collections.Generic.List<string> @_skippedNodes;
		private ErrorInfo @_error;

/* public properties */
		public bool @GarbageCollectorRequired
		{
			// U1 marshals the bool as a single byte when this getter is called across the native
			// boundary.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (this._garbageCollectorRequired);
			}
		}
		/// <summary>
		/// The lists are returned by reference, not copied, so changes made by the caller show up
		/// here.
		/// </summary>
		public System.Collections.Generic.List<string> @DeletedNodes
		{
			get
			{
				return (this._deletedNodes);
			}
		}
		public System.Collections.Generic.List<string> @SkippedNodes
		{
			get
			{
				return (this._skippedNodes);
			}
		}
		public ErrorInfo @Error
		{
			get
			{
				return (this._error);
			}
		}

/* public constructors */
		public HardDeleteRes([MarshalAs(UnmanagedType.U1)] bool @garbageCollectorRequired, System.Collections.Generic.List<string> @deletedNodes, System.Collections.Generic.List<string> @skippedNodes, ErrorInfo @error)
		{
			/* managed construction */
			this._garbageCollectorRequired = @garbageCollectorRequired;
			this._deletedNodes = @deletedNodes;
			this._skippedNodes = @skippedNodes;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// The bool formats as True or False and each list as its type name, so no node ids
			// appear in the text.
			@result = System.String.Format("HardDeleteRes {{GarbageCollectorRequired{0}, DeletedNodes{1}, SkippedNodes{2}, Error{3}}}", this._garbageCollectorRequired, this._deletedNodes, this._skippedNodes, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
