/*
 * Carries one flag, TrashBin, and converts it to and from a native ralveria.FeatureList through
 * raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ralveria;

namespace ralveria_bridge
{
	[Serializable()]
	public class FeatureList
	{
/* private data members */
		private bool @_trashBin;

/* public properties */
		public bool @TrashBin
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (this._trashBin);
			}
		}

/* public constructors */
		public FeatureList([MarshalAs(UnmanagedType.U1)] bool @trashBin)
		{
			this._trashBin = @trashBin;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result = System.String.Format("FeatureList {{TrashBin{0}}}", this._trashBin);
			GC.KeepAlive(this);
			return (@result);
		}
		internal static unsafe FeatureList FromCpp(ralveria.FeatureList* cpp)
		{
			// Only the first byte of the native value is read, and any nonzero byte means true.
			return new FeatureList(*(byte*)cpp != 0);
		}

		internal static unsafe ralveria.FeatureList* ToCpp(ralveria.FeatureList* target, FeatureList cs)
		{
			ralveria.FeatureList* cpp = target;
			*(bool*)cpp = cs.TrashBin;
			return cpp;
		}
	}
}
