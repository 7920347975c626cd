// Stand-in for the camera SDK's frame path: the frame-handler sink, frame filters and the frames
// they receive, plus the small enums the control takes (event execution mode, overlay position).
using System;
using System.Collections.Generic;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Threads the control's events run on. The simulated control always raises them on its
    /// delivery thread; the setting is only stored.
    /// </summary>
    public enum EventExecutionMode
    {
        MultiThreaded
    }

    /// <summary>
    /// Where an overlay bitmap is drawn; the simulated camera draws none.
    /// </summary>
    public enum PathPositions
    {
        None
    }

    /// <summary>
    /// One delivered frame. The buffer is owned by the control and valid only during the call.
    /// </summary>
    public class Frame
    {
        internal Frame(FrameType type, int width, int height, int stride, byte[] data, long number)
        {
            FrameType = type;
            Width = width;
            Height = height;
            Stride = stride;
            Data = data;
            FrameNumber = number;
        }

        /// <summary>Pixel format of the data.</summary>
        public FrameType FrameType { get; private set; }

        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }

        /// <summary>Height in lines.</summary>
        public int Height { get; private set; }

        /// <summary>Bytes per line.</summary>
        public int Stride { get; private set; }

        /// <summary>Pixel data, top line first.</summary>
        public byte[] Data { get; private set; }

        /// <summary>Running number since live start.</summary>
        public long FrameNumber { get; private set; }
    }

    /// <summary>
    /// Base of a frame filter: the control calls OnFrame for every frame on its delivery thread.
    /// </summary>
    public abstract class FrameFilterImpl
    {
        /// <summary>Handles one frame.</summary>
        public abstract void OnFrame(Frame frame);
    }

    /// <summary>
    /// A frame filter made by ICImagingControl.FrameFilterCreate.
    /// </summary>
    public class FrameFilter
    {
        internal FrameFilter(FrameFilterImpl impl)
        {
            Impl = impl;
        }

        internal FrameFilterImpl Impl { get; private set; }
    }

    /// <summary>
    /// Sink that hands frames, converted to its frame type, to its frame filters.
    /// </summary>
    public class FrameHandlerSink : IDisposable
    {
        /// <summary>
        /// A sink delivering frames of the given type. snapMode and bufferCount are accepted for
        /// callers; the simulated sink always runs in continuous mode without a buffer pool.
        /// </summary>
        public FrameHandlerSink(bool snapMode, int bufferCount, FrameType frameType)
        {
            FrameType = frameType;
            FrameFilters = new List<FrameFilter>();
        }

        /// <summary>Pixel format frames are converted to.</summary>
        public FrameType FrameType { get; private set; }

        /// <summary>Filters that receive each frame, in order.</summary>
        public List<FrameFilter> FrameFilters { get; private set; }

        /// <summary>
        /// Nothing to release. The control delivers to whatever sink it holds, so callers detach
        /// the sink from the control to stop delivery.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
