/*
 * Pairs a file path with the ErrorInfo from reverting it, both fixed at construction.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class RevertFileInfo
	{
/* private data members */
		private string @_path;
		private ErrorInfo @_error;

/* public properties */
		public string @Path
		{
			get
			{
				return (this._path);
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
		public RevertFileInfo(string @path, ErrorInfo @error)
		{
			/* managed construction */
			this._path = @path;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// Null arguments format as empty, so path "/a" with a null error gives "RevertFileInfo
			// {Path/a, Error}".
			@result = System.String.Format("RevertFileInfo {{Path{0}, Error{1}}}", this._path, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
