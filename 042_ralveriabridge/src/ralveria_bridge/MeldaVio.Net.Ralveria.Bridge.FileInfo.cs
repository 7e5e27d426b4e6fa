/*
 * Describes one file result: its path, its id, the ActionType applied and an ErrorInfo, all set
 * once through the constructor.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class FileInfo
	{
/* private data members */
		private string @_path;
		private string @_id;
		private ActionType @_action;
		private ErrorInfo @_error;

/* public properties */
		public string @Path
		{
			get
			{
				return (this._path);
			}
		}
		public string @Id
		{
			get
			{
				return (this._id);
			}
		}
		public ActionType @Action
		{
			get
			{
				return (this._action);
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
		public FileInfo(string @path, string @id, ActionType @action, ErrorInfo @error)
		{
			/* managed construction */
			this._path = @path;
			this._id = @id;
			this._action = @action;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// The action is formatted with its own ToString and the error with ErrorInfo.ToString.
			// There are no separators, so path "/a" and id "7" give "Path/a, Id7".
			@result = System.String.Format("FileInfo {{Path{0}, Id{1}, Action{2}, Error{3}}}", this._path, this._id, this._action, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
