/*
 * A serializable, read-only record that holds a DataReader, a Task yielding thumbnail bytes and a
 * transfer Uuid. The constructor stores its arguments without null checks.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
namespace ralveria
{
[Serializable]
public class FileContent
{
    private DataReader _content;
    private Task<byte[]> _thumbnail;
    private Uuid _transferId;
    public DataReader Content
    {
        get
        {
            return this._content;
        }
    }
    public Task<byte[]> Thumbnail
    {
        get
        {
            return this._thumbnail;
        }
    }
    public Uuid TransferId
    {
        get
        {
            return this._transferId;
        }
    }
    public FileContent(DataReader content, Task<byte[]> thumbnail, Uuid transferId)
    {
        this._content = content;
        this._thumbnail = thumbnail;
        this._transferId = transferId;
    }
    public override string ToString()
    {
        Uuid transferId = this._transferId;
        Task<byte[]> thumbnail = this._thumbnail;
        DataReader content = this._content;
        // Each label sits right against its value, and the doubled braces print as single ones.
        // The thumbnail task is shown through its own ToString, so it is never awaited here.
        string result = string.Format("FileContent {{Content{0}, Thumbnail{1}, TransferId{2}}}", content, thumbnail, transferId);
        GC.KeepAlive(this);
        return result;
    }
}
}
