/*
 * Plays an animated PNG from an application resource inside a WPF Image. Setting SourceUri reads
 * the resource bytes, walks the PNG chunks and composites every frame onto a full-size canvas up
 * front, keeping one frozen snapshot and one delay per frame. The first snapshot is copied into a
 * single WriteableBitmap that becomes Source, and a DispatcherTimer then copies each later
 * snapshot into that same bitmap, wrapping back to the first. IsPlaying starts and stops that
 * timer. StopAnimation clears the per-animation state before each load and when the control leaves
 * the visual tree.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Text;

namespace EvriLix.UI.Core;

public class AnimatedImage : Image
{
    /// <summary>
    /// Changing SourceUri reloads through LoadApng; setting it to null stops and drops the current
    /// animation.
    /// </summary>
    public static readonly DependencyProperty SourceUriProperty =
        DependencyProperty.Register(nameof(SourceUri), typeof(Uri), typeof(AnimatedImage),
            new PropertyMetadata(null, OnSourceUriChanged));

    /// <summary>
    /// Defaults to true, so a newly loaded multi-frame image starts playing unless this was set
    /// false beforehand.
    /// </summary>
    public static readonly DependencyProperty IsPlayingProperty =
        DependencyProperty.Register(nameof(IsPlaying), typeof(bool), typeof(AnimatedImage),
            new PropertyMetadata(true, OnIsPlayingChanged));

    public Uri? SourceUri
    {
        get => (Uri?)GetValue(SourceUriProperty);
        set => SetValue(SourceUriProperty, value);
    }

    public bool IsPlaying
    {
        get => (bool)GetValue(IsPlayingProperty);
        set => SetValue(IsPlayingProperty, value);
    }

    private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AnimatedImage animated)
            animated.LoadApng((Uri?)e.NewValue);
    }

    private static void OnIsPlayingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // With no timer (nothing loaded, or a single-frame image) a change is only stored;
        // LoadApng reads the stored value when it next builds a timer.
        if (d is not AnimatedImage animated || animated._timer is null)
            return;

        if ((bool)e.NewValue)
            animated._timer.Start();
        else
            animated._timer.Stop();
    }

    /// <summary>
    /// Holds the fcTL fields that ParseFctl reads at offsets 4 to 25 of the chunk data; the leading
    /// sequence number is not kept. Dispose 1 clears the frame region, 2 restores it, and any other
    /// value leaves it; blend 0 replaces pixels, any other value blends over them.
    /// </summary>
    private readonly record struct FrameControl(
        int Width,
        int Height,
        int XOffset,
        int YOffset,
        int DelayNum,
        int DelayDen,
        byte DisposeOp,
        byte BlendOp);

    /// <summary>
    /// Pairs a frame's control fields with the compressed payloads gathered for it, in file order,
    /// which DecodeFramePng re-wraps as IDAT chunks.
    /// </summary>
    private readonly record struct FrameInfo(FrameControl Control, List<byte[]> DataChunks);

    private void LoadApng(Uri? uri)
    {
        // Clearing first means a new SourceUri never mixes with the previous animation's frames or
        // timer.
        StopAnimation();

        if (uri is null)
            return;

        // A null result ends loading without touching Source.
        var resourceInfo = Application.GetResourceStream(uri);

        if (resourceInfo is null)
            return;

        using var stream = resourceInfo.Stream;
        // The whole resource is read into memory because ParseApng addresses chunks by absolute
        // byte position.
        var data = new byte[stream.Length];
        stream.ReadExactly(data);

        ParseApng(data);

        // With no IHDR or no fcTL frame, ParseApng returns early and _frames stays null from
        // StopAnimation, so Source is not replaced.
        if (_frames == null || _frames.Length == 0)
            return;

        // Every snapshot has the canvas size from IHDR, so the first one fixes the render target
        // and the reusable buffer; for example 100x50 gives a 20,000-byte Bgra32 buffer.
        int width = _frames[0].PixelWidth;
        int height = _frames[0].PixelHeight;

        _renderTarget = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
        _pixelBuffer = new byte[width * 4 * height];
        _currentFrame = 0;
        BlitToRenderTarget(_frames[0]);
        Source = _renderTarget;

        // A single frame stays static with no timer; otherwise the first interval is the first
        // frame's delay.
        if (_frames.Length > 1)
        {
            _timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = _delays![0]
            };
            _timer.Tick += OnTimerTick;

            if (IsPlaying)
                _timer.Start();
        }
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        if (_frames == null || _delays == null)
            return;

        // Advancing then wrapping at _loopEndFrame, the snapshot count, loops forever; with 3
        // frames the order is 0, 1, 2, 0, and so on.
        _currentFrame++;

        if (_currentFrame >= _loopEndFrame)
            _currentFrame = 0;

        BlitToRenderTarget(_frames[_currentFrame]);

        // The interval set here is how long the frame just drawn stays shown, since the next tick
        // replaces it.
        if (_timer is not null)
            _timer.Interval = _delays[_currentFrame];
    }

    /// <summary>
    /// Copies a composited frame into the fixed render target.
    /// WritePixels keeps the same bitmap instance, so Source is not reassigned.
    /// </summary>
    private void BlitToRenderTarget(BitmapSource frame)
    {
        if (_renderTarget is null || _pixelBuffer is null)
            return;

        // Snapshots match the render target size, so one stride serves both the copy out and the
        // write in.
        int stride = _renderTarget.PixelWidth * 4;
        frame.CopyPixels(_pixelBuffer, stride, 0);
        _renderTarget.WritePixels(
            new Int32Rect(0, 0, _renderTarget.PixelWidth, _renderTarget.PixelHeight),
            _pixelBuffer, stride, 0);
    }

    #region APNG Parsing & Compositing

    /// <summary>
    /// Minimal APNG parser. Parses the chunk structure of an APNG file,
    /// composites each frame onto a canvas per the APNG spec, and stores
    /// the resulting list of full-frame canvas snapshots.
    /// </summary>
    private void ParseApng(byte[] data)
    {
        int pos = 8; // skip PNG signature

        byte[]? ihdrChunk = null;
        int canvasWidth = 0;
        int canvasHeight = 0;

        var frames = new List<FrameInfo>();
        FrameControl? currentControl = null;
        List<byte[]>? currentData = null;

        // Each chunk is a 4-byte big-endian length, a 4-byte type, the data and a 4-byte CRC,
        // hence the 12 added to length; the loop needs at least the length and type left to read.
        while (pos + 8 <= data.Length)
        {
            int length = ReadInt32BE(data, pos);

            // A chunk running past the end stops the scan; frames collected so far are still
            // composited.
            if (pos + 12 + length > data.Length)
                break;

            // Chunk types other than the four handled below are stepped over without inspection.
            string type = Encoding.ASCII.GetString(data, pos + 4, 4);

            switch (type)
            {
                case "IHDR":
                    // The IHDR data is kept whole because DecodeFramePng reuses its bytes after
                    // width and height; the canvas size comes from its first eight bytes.
                    ihdrChunk = new byte[length];
                    Array.Copy(data, pos + 8, ihdrChunk, 0, length);
                    canvasWidth = ReadInt32BE(data, pos + 8);
                    canvasHeight = ReadInt32BE(data, pos + 12);
                    break;

                case "fcTL":
                    // Finalize any pending frame before starting a new one
                    if (currentControl.HasValue && currentData != null)
                        frames.Add(new FrameInfo { Control = currentControl.Value, DataChunks = currentData });

                    // Each fcTL opens a fresh data list, so IDAT and fdAT chunks attach to the
                    // most recent fcTL.
                    currentControl = ParseFctl(data, pos + 8);
                    currentData = new List<byte[]>();
                    break;

                case "IDAT":
                    // IDAT is part of the first frame only when an fcTL precedes it
                    if (currentData != null)
                    {
                        var dataChunk = new byte[length];
                        Array.Copy(data, pos + 8, dataChunk, 0, length);
                        currentData.Add(dataChunk);
                    }
                    break;

                case "fdAT":
                    // In APNG, fdAT = 4-byte sequence number + zlib data.
                    // Stripping the first 4 bytes yields a valid IDAT payload.
                    if (currentData != null && length > 4)
                    {
                        var dataChunk = new byte[length - 4];
                        // pos + 12 is the data start (pos + 8) plus the 4-byte sequence number; a
                        // 1,004-byte fdAT yields a 1,000-byte payload.
                        Array.Copy(data, pos + 12, dataChunk, 0, length - 4);
                        currentData.Add(dataChunk);
                    }
                    break;
            }

            // Advancing by the full chunk size, e.g. 25 bytes for a 13-byte IHDR, lands on the
            // next length field.
            pos += 12 + length;
        }

        // Finalize last pending frame
        if (currentControl.HasValue && currentData != null)
            frames.Add(new FrameInfo { Control = currentControl.Value, DataChunks = currentData });

        // Without IHDR there is no header to rebuild sub-frames from, and without fcTL there are
        // no frames.
        if (ihdrChunk is null || frames.Count == 0)
            return;

        // The canvas persists across frames, so each frame is composited over whatever the
        // previous frame's disposal left.
        var canvas = new WriteableBitmap(canvasWidth, canvasHeight, 96, 96, PixelFormats.Bgra32, null);

        var composited = new List<BitmapSource>();
        var delays = new List<TimeSpan>();

        foreach (var frameInfo in frames)
        {
            var fc = frameInfo.Control;

            // The delay is DelayNum/DelayDen seconds, with a zero denominator read as 100; 1/0
            // gives 10 ms and 50/1000 gives 50 ms.
            var delay = 1000.0 * fc.DelayNum / (fc.DelayDen == 0 ? 100 : fc.DelayDen);
            delays.Add(TimeSpan.FromMilliseconds(delay));

            // Snapshot region before blending (required only for DisposeOp = Previous)
            byte[]? restoreRegion = null;
            // The pre-blend pixels are kept because disposal 2 reverts the region to how it looked
            // before this frame was drawn.
            if (fc.DisposeOp == 2)
                restoreRegion = CopyCanvasRegion(canvas, fc.XOffset, fc.YOffset, fc.Width, fc.Height);

            // Decode sub-frame PNG from its IDAT/fdAT chunks
            var frameImage = DecodeFramePng(ihdrChunk, fc.Width, fc.Height, frameInfo.DataChunks);

            // A frame that fails to decode adds no snapshot and leaves the canvas unchanged.
            if (frameImage is not null)
            {
                // Apply APNG blend mode
                if (fc.BlendOp == 0)
                    BlitFrame(canvas, frameImage, fc.XOffset, fc.YOffset, fc.Width, fc.Height);
                else
                    BlendFrame(canvas, frameImage, fc.XOffset, fc.YOffset, fc.Width, fc.Height);

                // Snapshot the full canvas as a frozen bitmap for this frame
                var snapshot = new WriteableBitmap(canvas);
                // Freezing makes the snapshot immutable, and as a separate bitmap it is not
                // altered by later blending or disposal on the canvas.
                snapshot.Freeze();
                composited.Add(snapshot);

                // Apply DisposeOp for the next iteration
                if (fc.DisposeOp == 1)
                    ClearCanvasRegion(canvas, fc.XOffset, fc.YOffset, fc.Width, fc.Height);
                else if (fc.DisposeOp == 2 && restoreRegion is not null)
                    RestoreCanvasRegion(canvas, restoreRegion, fc.XOffset, fc.YOffset, fc.Width, fc.Height);
            }
        }

        // _loopEndFrame takes the snapshot count, so playback wraps after the last snapshot.
        _frames = composited.ToArray();
        _delays = delays.ToArray();
        _loopEndFrame = _frames.Length;
    }

    /// <summary>
    /// Decodes a sub-frame PNG constructed from a fresh IHDR + one or more IDAT chunks
    /// and converts it to Bgra32.
    /// </summary>
    private static BitmapSource? DecodeFramePng(byte[] ihdrData, int frameW, int frameH, List<byte[]> dataChunks)
    {
        // A frame with no data chunks yields null, which ParseApng treats as undecodable.
        if (dataChunks.Count == 0)
            return null;

        using var ms = new MemoryStream();

        // Writes the standard 8-byte PNG signature so PngBitmapDecoder accepts the stream.
        ms.Write([137, 80, 78, 71, 13, 10, 26, 10]);

        // IHDR bytes from offset 8 on are copied unchanged after the frame's own width and height,
        // so each sub-frame decodes with the file's pixel format.
        WriteChunk(ms, "IHDR", w =>
        {
            WriteInt32BE(w, frameW);
            WriteInt32BE(w, frameH);
            w.Write(ihdrData, 8, ihdrData.Length - 8);
        });

        // Each payload becomes its own IDAT in original order, so together they continue one
        // compressed stream.
        foreach (var chunk in dataChunks)
            WriteChunk(ms, "IDAT", w => w.Write(chunk));

        WriteChunk(ms, "IEND", _ => { });

        // Rewinding is needed because the decoder reads from the current position.
        ms.Position = 0;

        try
        {
            // OnLoad decodes at once, before the MemoryStream is disposed; converting to Bgra32
            // gives the 4-byte layout the blending helpers index, and any decode failure returns
            // null.
            var decoder = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return new FormatConvertedBitmap(decoder.Frames[0], PixelFormats.Bgra32, null, 0);
        }
        catch
        {
            return null;
        }
    }

    private static void BlitFrame(WriteableBitmap canvas, BitmapSource frame, int x, int y, int w, int h)
    {
        // Replace mode: the frame's bytes, alpha included, overwrite the region outright.
        int stride = w * 4;
        var pixels = new byte[stride * h];
        frame.CopyPixels(pixels, stride, 0);
        canvas.WritePixels(new Int32Rect(x, y, w, h), pixels, stride, 0);
    }

    /// <summary>
    /// Porter-Duff "source over" blending for APNG blend_op = Over.
    /// Reads current canvas state, composites the frame pixel-by-pixel, then writes back.
    /// </summary>
    private static void BlendFrame(WriteableBitmap canvas, BitmapSource frame, int x, int y, int w, int h)
    {
        int stride = w * 4;
        var src = new byte[stride * h];
        var dst = new byte[stride * h];

        frame.CopyPixels(src, stride, 0);
        canvas.CopyPixels(new Int32Rect(x, y, w, h), dst, stride, 0);

        // Straight-alpha over: outA = sa + da*(255-sa)/255, and each channel is weighted by its
        // alpha then divided by outA. With sa 128 and da 255, outA is 255, and source 200 over
        // canvas 100 gives (25600 + 12700)/255 = 150.
        for (int i = 0; i < src.Length; i += 4)
        {
            byte sa = src[i + 3];

            // An opaque source pixel replaces the canvas pixel and skips the arithmetic.
            if (sa == 255)
            {
                dst[i] = src[i];
                dst[i + 1] = src[i + 1];
                dst[i + 2] = src[i + 2];
                dst[i + 3] = 255;
            }
            else if (sa > 0)
            {
                // A fully transparent source pixel (sa 0) never reaches this branch and leaves the
                // canvas pixel as it was.
                byte da = dst[i + 3];
                int outA = sa + da * (255 - sa) / 255;

                if (outA > 0)
                {
                    dst[i] = (byte)((src[i] * sa + dst[i] * da * (255 - sa) / 255) / outA);
                    dst[i + 1] = (byte)((src[i + 1] * sa + dst[i + 1] * da * (255 - sa) / 255) / outA);
                    dst[i + 2] = (byte)((src[i + 2] * sa + dst[i + 2] * da * (255 - sa) / 255) / outA);
                    dst[i + 3] = (byte)outA;
                }
            }
        }

        canvas.WritePixels(new Int32Rect(x, y, w, h), dst, stride, 0);
    }

    /// <summary>
    /// Uses the same w*4 stride as RestoreCanvasRegion so the saved bytes write back to the same
    /// rectangle.
    /// </summary>
    private static byte[] CopyCanvasRegion(WriteableBitmap canvas, int x, int y, int w, int h)
    {
        int stride = w * 4;
        var pixels = new byte[stride * h];
        canvas.CopyPixels(new Int32Rect(x, y, w, h), pixels, stride, 0);
        return pixels;
    }

    private static void RestoreCanvasRegion(WriteableBitmap canvas, byte[] pixels, int x, int y, int w, int h) =>
        canvas.WritePixels(new Int32Rect(x, y, w, h), pixels, w * 4, 0);

    /// <summary>
    /// All-zero Bgra32 bytes are transparent black, which disposal 1 needs.
    /// </summary>
    private static void ClearCanvasRegion(WriteableBitmap canvas, int x, int y, int w, int h)
    {
        var blank = new byte[w * h * 4];
        canvas.WritePixels(new Int32Rect(x, y, w, h), blank, w * 4, 0);
    }

    #endregion

    // ── Binary helpers ──────────────────────────────────────────────────

    private static FrameControl ParseFctl(byte[] data, int offset) =>
        new()
        {
            Width = ReadInt32BE(data, offset + 4),
            Height = ReadInt32BE(data, offset + 8),
            XOffset = ReadInt32BE(data, offset + 12),
            YOffset = ReadInt32BE(data, offset + 16),
            DelayNum = ReadUInt16BE(data, offset + 20),
            DelayDen = ReadUInt16BE(data, offset + 22),
            DisposeOp = data[offset + 24],
            BlendOp = data[offset + 25],
        };

    /// <summary>
    /// Combines four bytes most significant first; 00 00 01 2C reads as 300.
    /// </summary>
    private static int ReadInt32BE(byte[] data, int offset) =>
        (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];

    private static int ReadUInt16BE(byte[] data, int offset) =>
        (data[offset] << 8) | data[offset + 1];

    /// <summary>
    /// Writes the low 32 bits most significant first, the inverse of ReadInt32BE.
    /// </summary>
    private static void WriteInt32BE(Stream s, int value)
    {
        s.WriteByte((byte)(value >> 24));
        s.WriteByte((byte)(value >> 16));
        s.WriteByte((byte)(value >> 8));
        s.WriteByte((byte)value);
    }

    /// <summary>
    /// The data is buffered first because its length must be written before it; the CRC covers type
    /// and data but not the length.
    /// </summary>
    private static void WriteChunk(Stream output, string type, Action<Stream> writeData)
    {
        using var chunkData = new MemoryStream();
        writeData(chunkData);
        var dataBytes = chunkData.ToArray();
        var typeBytes = Encoding.ASCII.GetBytes(type);

        WriteInt32BE(output, dataBytes.Length);
        output.Write(typeBytes);
        output.Write(dataBytes);

        // Casting to int keeps the bit pattern, so all 32 bits of the CRC are written.
        uint crc = Crc32(typeBytes, dataBytes);
        WriteInt32BE(output, (int)crc);
    }

    /// <summary>
    /// Table-driven CRC-32 over type then data as one continuous sequence, starting from all ones
    /// and inverted at the end.
    /// </summary>
    private static uint Crc32(byte[] type, byte[] data)
    {
        uint crc = 0xFFFFFFFF;

        foreach (byte b in type)
            crc = (crc >> 8) ^ Crc32Table[(int)((crc ^ b) & 0xFF)];

        foreach (byte b in data)
            crc = (crc >> 8) ^ Crc32Table[(int)((crc ^ b) & 0xFF)];

        return crc ^ 0xFFFFFFFF;
    }

    private static readonly uint[] Crc32Table = BuildCrc32Table();

    /// <summary>
    /// Builds one entry per byte value, each from eight shift-and-xor steps.
    /// </summary>
    private static uint[] BuildCrc32Table()
    {
        var table = new uint[256];

        for (uint n = 0; n < 256; n++)
        {
            uint c = n;

            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;

            table[n] = c;
        }

        return table;
    }

    // ── Lifecycle ───────────────────────────────────────────────────────

    private DispatcherTimer? _timer;
    /// <summary>
    /// _frames and _delays are indexed together by _currentFrame; both are null until a load
    /// produces frames.
    /// </summary>
    private BitmapSource[]? _frames;
    private TimeSpan[]? _delays;
    private int _currentFrame;
    private int _loopEndFrame;

    /// <summary>
    /// The fixed-size WriteableBitmap that receives every frame via WritePixels.
    /// </summary>
    private WriteableBitmap? _renderTarget;
    private byte[]? _pixelBuffer;

    private void StopAnimation()
    {
        if (_timer is not null)
        {
            // Detaching the handler before dropping the timer leaves the discarded timer with no
            // reference back to this control.
            _timer.Tick -= OnTimerTick;
            _timer.Stop();
            _timer = null;
        }

        _frames = null;
        _delays = null;
        _currentFrame = 0;
        _loopEndFrame = 0;
        // Source still holds the old render target; only the reference kept here is dropped.
        _renderTarget = null;
        _pixelBuffer = null;
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);

        // Leaving the visual tree stops the timer and drops the frames, so a detached control
        // holds no timer; rejoining the visual tree reloads it from SourceUri.
        if (VisualParent is null)
            StopAnimation();
        else if (_frames is null && SourceUri is not null)
            LoadApng(SourceUri);
    }
}
