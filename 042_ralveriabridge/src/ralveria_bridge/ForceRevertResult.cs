/*
 * Pairs the list of per-file revert results with an overall ErrorInfo, both set once in the
 * constructor.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class ForceRevertResult
	{
/* private data members */
		private System.Collections.Generic.List<RevertFileInfo> @_files;
		private ErrorInfo @_error;

/* public properties */
		public System.Collections.Generic.List<RevertFileInfo> @Files
		{
			// Returns the stored list itself, so callers who add or remove entries change this
			// result.
			get
			{
				return (this._files);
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
		public ForceRevertResult(System.Collections.Generic.List<RevertFileInfo> @files, ErrorInfo @error)
		{
			/* managed construction */
			this._files = @files;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// List<T>.ToString yields the type name, so individual files do not appear in the
			// text.
			@result = System.String.Format("ForceRevertResult {{Files{0}, Error{1}}}", this._files, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
