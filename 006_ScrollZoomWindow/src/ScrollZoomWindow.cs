/*
 * A Windows Forms control that shows a stream of image frames on a hardware renderer, with
 * scrolling and zooming driven by the mouse. Callers hand frames to UpdateImage, which copies them
 * into a ring buffer under _bufferLock and raises _updateTexture. A separate render loop, woken by
 * Redraw, runs OnRender under _lock: it swaps in a queued render plugin, recreates or resizes the
 * renderer when asked, uploads the newest frame through the plugin, draws the overlay for the
 * current ViewState and flips. A thread-pool timer that re-arms itself fades the zoom label and
 * requests redraws. Zoom, angle, origin and coordinate conversion are held by
 * ScrollZoomController, and this control forwards to it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using BRARERIX.Image;
using Rendering;
using GraphicsGui;

namespace ScrollZoomWindow
{
    /// <summary>
    /// ScrollZoomWindow
    /// </summary>
    public class ScrollZoomWindow : UserControl
    {
        /// <summary>
        /// Native entry points. FillBuffer and FillBuffer2 use fillBuffer; the timer functions are
        /// private to this class.
        /// </summary>
        static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void* MemCpy(void* dest, void* src, int count);

            /// <summary>
            /// Source and destination take separate strides, so rows padded differently can be
            /// copied. The caller must keep both buffers locked until the call returns.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", EntryPoint = "fillBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void fillBuffer(byte* pSrc, byte* pDest, int width, int height, int srcStride, int dstStride);

            [DllImport("WinMM.dll", SetLastError = true)]
            private static extern uint timeSetEvent(int msDelay, int msResolution, TimerEventHandler handler, ref int userCtx, int eventType);

            [DllImport("WinMM.dll", SetLastError = true)]
            private static extern uint timeKillEvent(uint timerEventId);

            /// <summary>
            /// Shape of the callback that timeSetEvent invokes. A delegate passed to native code
            /// must stay referenced for as long as the timer can fire it.
            /// </summary>
            public delegate void TimerEventHandler(uint id, uint msg, ref int userCtx, int rsv1, int rsv2);
        }

        /// <summary>
        /// Raised after a wheel zoom and by every ZoomFactor set, on whichever thread made the
        /// change. This includes the render pass, when a frame of a new size refits the zoom.
        /// </summary>
        public event EventHandler ZoomChanged;

        /// <summary>
        /// Hands the active renderer to OverlayUpdate subscribers so they can draw over the
        /// plugin's image. Only this assembly can set it.
        /// </summary>
        public class OverlayUpdateEventArgs : EventArgs
        {
            public IRenderer Renderer { get; internal set; }
        }

        /// <summary>
        /// Raised once per Live frame that has an image, after the plugin draws and the renderer
        /// state is reset, and before the GUI overlay is drawn.
        /// </summary>
        public event EventHandler<OverlayUpdateEventArgs> OverlayUpdate;

        public event EventHandler DisplayParamsChanged;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Captured in the constructor. Reading Handle creates the window handle if none exists
        /// yet, and CreateRenderer binds every renderer it creates to this value.
        /// </summary>
        IntPtr _windowHandle;

        /// <summary>
        /// Created only through Init/CreateRenderer inside OnRender, and disposed there or by the
        /// render thread's OnClose handler.
        /// </summary>
        IRenderer _renderer;

        /// <summary>
        /// The setter writes the queued plugin and OnRender promotes it to current. Both fields are
        /// accessed only under _lock.
        /// </summary>
        ScrollZoomWindowRenderer _nextRenderPlugin;
        ScrollZoomWindowRenderer _currentRenderPlugin;

        /// <summary>
        /// Set when a plugin change throws away the ring buffer. While it is set, Render neither
        /// clears nor draws. UpdateImage clears it when a new frame arrives.
        /// </summary>
        volatile bool _shawLastImage = false;
        /// <summary>
        /// Starts true so that the plugin assigned in the constructor is installed by the render
        /// loop. While it is true, UpdateImage drops incoming frames.
        /// </summary>
        volatile bool _updateRenderPlugin = true;
        volatile bool _updateTexture = false;
        volatile bool _resizeGraphics = false;
        /// <summary>
        /// Starts true. It is also set again by OnClose and by an InvalidOperationException during
        /// texture upload. The next OnRender then recreates the renderer.
        /// </summary>
        volatile bool _initRenderer = true;

        /// <summary>
        /// _lock guards the plugin fields and the whole render pass, and _bufferLock guards
        /// _buffer. Wherever both are held, _lock is taken first: in the RenderPlugin setter, and
        /// in OnRender through UpdateImageInternal.
        /// </summary>
        object _lock = new object();
        object _bufferLock = new object();

        ViewState _state = ViewState.None;
        /// <summary>
        /// Created unset, so the first OnRender blocks in Wait until the constructor's RenderPlugin
        /// assignment calls Set.
        /// </summary>
        ManualResetEventSlim _waitHandle = new ManualResetEventSlim();

        /// <summary>
        /// Owns all view geometry. Its image size starts at 256x256 and is replaced when the first
        /// frame of a different size is uploaded.
        /// </summary>
        ScrollZoomController _controller;

        /// <summary>
        /// マウスドラッグ原点
        /// </summary>
        Point? _dragOrigin = null;

        /// <summary>
        /// Used one-shot with Change(16, -1) and re-armed at the end of each callback. Ticks
        /// therefore never overlap, and the real period is 16 ms plus the time the callback takes.
        /// </summary>
        System.Threading.Timer _timer;

        MyLabel _lblStateInfo;
        MyLabel _lblZoomInfo;

        /// <summary>
        /// Progress bar shown while IsWaiting is true, advanced by _waittimer every 30 ms.
        /// </summary>
        MyProgressBar _progressAutoFocus;
        LoadingInfo _loadingInfo;
        volatile bool _isWaiting;

        System.Threading.Timer _waittimer = null;

        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// 表示によく利用するレンダースレッド
        /// </summary>
        RenderThread _renderThread = new RenderThread();

        /// <summary>
        /// Most recent frame taken from the ring buffer for display. When it is null in Live state,
        /// Render shows the loading indicator. Start, End, the State setter and a plugin change all
        /// null it.
        /// </summary>
        ImageDescriptor _newImage = null;
        bool _controlEnable = false;

        /// <summary>
        /// Recreated by UpdateImage whenever a frame's format, width or height differs from the
        /// buffer's.
        /// </summary>
        RingBuffer _buffer = null;

        volatile bool _vFlip = false;
        volatile bool _hFlip = false;

        /// <summary>
        /// A request that may come from any thread. The next Render consumes it and clears the
        /// flag.
        /// </summary>
        volatile bool _resetProfiler = false;

        /// <summary>
        /// オーバーレイパネル
        /// </summary>
        MyPanel _scrollZoomPanel;

        /// <param name="e"></param>
        protected virtual void OnOverlayUpdate(OverlayUpdateEventArgs e)
        {
            // Raises the event with this control as the sender, passing the renderer the handlers
            // should draw with.
            if (OverlayUpdate != null)
                OverlayUpdate(this, e);
        }

        /// <summary>
        /// Relays controller display changes and flip changes to subscribers, with empty event
        /// arguments.
        /// </summary>
        protected virtual void OnDisplayParamsChanged()
        {
            if (DisplayParamsChanged != null)
            {
                DisplayParamsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// ビューポートのイベントロック
        /// </summary>
        /// <returns></returns>
        public bool LockMouseEvents { get; set; }

        /// <summary>
        /// Order matters here. The overlay widgets must exist before the timer starts, because each
        /// tick reads _lblZoomInfo. The handle is captured before the render loop can create a
        /// renderer. In design mode neither the timer nor the render loop is started.
        /// </summary>
        public ScrollZoomWindow()
        {
            _controller = new ScrollZoomController(this);
            _controller.ImageSize = new Size(256, 256);
            _controller.DisplayPramsChanged += new EventHandler(_controller_DisplayPramsChanged);


            InitializeComponent();
            ClientSize = ClientRectangle.Size;

            // The GUI layer is bound to this control before InitializeOverlay creates widgets in
            // it.
            MyGui.Init(this);
            InitializeOverlay();
            State = ViewState.None;

            RegionEnabled = true;

            MouseDown += new MouseEventHandler(control_MouseDown);
            MouseMove += new MouseEventHandler(control_MouseMove);
            MouseDoubleClick += new MouseEventHandler(control_MouseDoubleClick);

            ParentChanged += new EventHandler(control_ParentChanged);
            // Disposing the control (its form closing) stops the render thread, which would
            // otherwise keep the process alive.
            Disposed += new EventHandler(ScrollZoomWindow_Disposed);

            Paint += new PaintEventHandler(control_Paint);
            Resize += new EventHandler(control_Resize);

            // These setters raise DisplayParamsChanged. No handler can be attached yet while the
            // constructor runs.
            VFlip = false;
            HFlip = false;

            _windowHandle = Handle;

            if (!DesignMode)
            {
                // With Opaque set, WinForms does not paint the background. All visible output
                // comes from the renderer's Flip.
                SetStyle(ControlStyles.Opaque, true);

                // The callback runs on a thread-pool thread. It fades the zoom label, wakes the
                // render loop and schedules the next tick.
                _timer = new System.Threading.Timer((o) =>
                {
                    try
                    {
                        OnUpdateZoomInfo();
                        Redraw();
                        _timer.Change(16, -1);
                    }
                    catch (Exception e)
                    {
                        Util.Log.WriteException(e);
                    }
                });

                _renderThread.OnRender += (s, e) => { OnRender(); };
                // When the render thread closes, its renderer is released. _initRenderer is set so
                // that a later pass builds a new one.
                _renderThread.OnClose += (s, e) =>
                {
                    _renderer.Dispose();
                    _initRenderer = true;
                };
                _initRenderer = true;
                _renderThread.Start();

                // Queues the default plugin and sets _waitHandle, which releases the render pass
                // blocked in Wait.
                RenderPlugin = new DefaultScrollZoomWindowRenderer();

                // The first tick is armed only after the render loop and plugin exist, since each
                // tick calls Redraw.
                _timer.Change(16, -1);
            }
        }

        /// <summary>
        /// レンダリングプラグインを取得または設定．
        /// </summary>
        public ScrollZoomWindowRenderer RenderPlugin
        {
            // Returns the plugin already installed by OnRender, not the queued one. It is null
            // until the first render pass that runs with a renderer present.
            get
            {
                lock (_lock)
                {
                    return _currentRenderPlugin;
                }
            }
            set
            {
                // _waitHandle is reset before taking _lock, so the render thread stops at the
                // top of OnRender until the new plugin is queued.
                _waitHandle.Reset();

                lock (_lock)
                {
                    // Setting the plugin that is already current or already queued changes
                    // nothing, but it still triggers a redraw.
                    if (_nextRenderPlugin != value && _currentRenderPlugin != value)
                    {
                        // Buffered frames were produced for the previous plugin, so they are
                        // discarded. The next frame rebuilds the buffer.
                        lock (_bufferLock)
                        {
                            if (_buffer != null)
                            {
                                _shawLastImage = true;
                                _buffer.Dispose();
                                _buffer = null;
                            }
                        }


                        if (_newImage != null)
                        {
                            _newImage.Dispose();
                            _newImage = null;
                        }

                        _nextRenderPlugin = value;

                        _updateRenderPlugin = true;
                    }
                    // Wakes the render loop. It then blocks on _lock, and then on _waitHandle,
                    // until this setter finishes.
                    Redraw();
                }

                _waitHandle.Set();
                // The caller does not wait for the render pass that swaps the plugin in, so the
                // UI thread never blocks on the render thread; UpdateImage drops frames until the
                // swap is done.
            }
        }

        /// <summary>
        /// ディスプレイパラメタが変更された．
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _controller_DisplayPramsChanged(object sender, EventArgs e)
        {
            OnDisplayParamsChanged();
        }

        /// <summary>
        /// コントロールの破棄
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollZoomWindow_Disposed(object sender, EventArgs e)
        {
            if (_renderThread != null)
                _renderThread.Stop();
        }

        // 親コントロールの初期化
        void control_ParentChanged(object sender, EventArgs e)
        {
            // Removed first, so a parent change more than once leaves one subscription.
            MouseWheel -= new MouseEventHandler(parent_MouseWheel);
            MouseWheel += new MouseEventHandler(parent_MouseWheel);
        }

        // マウスホイール
        void parent_MouseWheel(object sender, MouseEventArgs e)
        {
            // The data point under the cursor is captured before zooming. Afterwards the cursor is
            // moved to where that point now appears, so the zoom stays anchored under the mouse.
            // The wheel event already gives the cursor in client coordinates.
            Point local = e.Location;
            // Captures the data coordinate under the cursor at the current zoom.
            var valueOrigin = _controller.DataPointFromWindowPoint(local.ToPointF());

            // Each notch changes zoom by a fixed factor, whatever the delta's size. For example,
            // 1.0 becomes 1.2 when scrolling up and about 0.833 when scrolling down. A delta of 0
            // leaves zoom unchanged but still raises ZoomChanged and repositions the cursor.
            if (e.Delta < 0)
            {
                _controller.Zoom(local, (1.0f / 1.2f));

            }
            else if (e.Delta > 0)
            {
                _controller.Zoom(local, 1.2f);
            }

            if (ZoomChanged != null)
                ZoomChanged(this, new EventArgs());

            Cursor.Position = PointToScreen(_controller.WindowPointFromDataPoint(valueOrigin).Round());

            // Restores the zoom label to full opacity, and the timer fades it out again.
            UpdateZoomTexture();
        }

        void control_MouseDoubleClick(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// A right-button press starts panning. The press point is kept as the origin of the first
        /// drag step.
        /// </summary>
        void control_MouseDown(object sender, MouseEventArgs e)
        {
            if (!LockMouseEvents)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    _dragOrigin = e.Location;
                    Cursor.Current = Cursors.Hand;
                }
            }
        }

        void control_MouseMove(object sender, MouseEventArgs e)
        {
            var r = new RectangleF(e.X - 2, e.Y - 2, 5, 5);

            if (!LockMouseEvents)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    if (_dragOrigin.HasValue)
                    {
                        // The step is the previous point minus the current one. Dragging 10 px to
                        // the right gives (-10, 0). Because the origin is updated on each move,
                        // every Move call receives an incremental delta.
                        var d = _dragOrigin.Value - e.Location.ToSize();
                        _controller.Move(d);
                    }
                    _dragOrigin = e.Location;

                    Cursor.Current = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// The controller learns the new size at once. The renderer is resized on the next render
        /// pass through _resizeGraphics. Any exception from these steps is swallowed.
        /// </summary>
        void control_Resize(object sender, EventArgs e)
        {
            try
            {
                ClientSize = ClientRectangle.Size;

                _controller.NotifyResize(ClientSize);

                _resizeGraphics = true;
            }
            catch (Exception)
            {
            }
        }

        void control_Paint(object sender, PaintEventArgs pe)
        {
            // In the designer no renderer exists, so the area is filled with the renderer's
            // startup clear color.
            if (DesignMode)
            {
                Brush brush = new SolidBrush(Color.FromArgb(22, 81, 156));
                pe.Graphics.FillRectangle(brush, pe.ClipRectangle);
            }
        }



        /// <summary>
        /// Disposes any previous renderer, creates a new one on the captured handle and
        /// re-initializes the installed plugin against it. It then logs the driver name and the
        /// maximum texture size. Any failure inside the try becomes a plain Exception without the
        /// original as inner exception. OnRender logs it, and because _initRenderer is still true,
        /// the next pass tries again.
        /// </summary>
        void CreateRenderer()
        {
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }

            try
            {
                Util.Log.WriteLine("--- Initialize Graphics  ---");
                // The renderer draws directly to the window, so WinForms double buffering, enabled
                // in InitializeComponent, is turned off before binding.
                DoubleBuffered = false;
                _renderer = new TisgxRenderer();
                _renderer.Init(_windowHandle);
                if (RenderPlugin != null)
                {
                    RenderPlugin.Init(_renderer, this);
                }

                var name = ((TisgxRenderer)_renderer).BrarerixGx.GetDriverName();

                if (String.IsNullOrEmpty(name))
                {
                    Util.Log.WriteLine("Internal BrarerixGX driver is not valid.");
                }
                else
                {
                    Util.Log.WriteLine("Internal BrarerixGx driver: " + name);
                }

                var caps = ((TisgxRenderer)_renderer).BrarerixGx.DeviceCaps;
                Util.Log.WriteLine("Max Texture Width: " + caps.MaxTextureWidth);
                Util.Log.WriteLine("Max Texture Height: " + caps.MaxTextureHeight);
            }
            catch
            {
                throw new Exception("Failed to create BrarerixGX renderer.");
            }


            // Every Render overwrites this clear color with white.
            _renderer.ClearColor = Color.FromArgb(22, 81, 156);
            _renderer.Origin = new PointF(0, 0);

            // Points the GUI layer at the new renderer, because widgets drawn through the old one
            // would target a disposed device.
            MyGui.Reset(_renderer);
        }

        /// <param name="pe">GDI描画領域パラメタ</param>
        void OnRender(PaintEventArgs pe = null)
        {
            BRARERIX.Helper.InStackProfiler.StartSection("ScrollZoomWindow::OnRender");
            try
            {
                // Blocks while the RenderPlugin setter is replacing the plugin.
                _waitHandle.Wait();

                lock (_lock)
                {
                    if (_renderer != null && _updateRenderPlugin)
                    {
                        _currentRenderPlugin = _nextRenderPlugin;
                        // The new plugin is initialized against the existing renderer, and the
                        // current frame is uploaded again for it.
                        _currentRenderPlugin.Init(_renderer, this);

                        _updateRenderPlugin = false;
                        _updateTexture = true;
                    }

                    // 表示系
                    if (_initRenderer)
                    {
                        // A new renderer has no texture and does not know the window size, so both
                        // upload and resize are forced afterwards.
                        Init();
                        _initRenderer = false;
                        _updateTexture = true;
                        _resizeGraphics = true;
                    }

                    if (_resizeGraphics)
                    {
                        _renderer.NotifyResize(ClientRectangle.Size);

                        _resizeGraphics = false;
                        _updateTexture = true;
                    }

                    // This profiler section covers both the upload and the drawing of the frame.
                    BRARERIX.Helper.InStackProfiler.StartSection("ScrollZoomWindow::UpdateImageInternal");
                    if (_updateTexture)
                    {
                        UpdateImageInternal();
                        _updateTexture = false;
                    }
                    Render(pe);
                    BRARERIX.Helper.InStackProfiler.EndSection();

                    // ディスプレイに描画してビデオメモリとの同期をとる
                    try
                    {
                        // If presenting fails, the device is reset. A successful reset forces a
                        // texture upload, because device resources must be recreated. If the reset
                        // fails, nothing changes, and the next pass tries to present again.
                        _renderer.Flip(pe);
                    }
                    catch
                    {
                        if (_renderer.Reset())
                        {
                            _updateTexture = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Util.Log.WriteLine("Exception in ScrollAndZoomWindow::OnRender().");
                Util.Log.WriteException(err);
            }
            BRARERIX.Helper.InStackProfiler.EndSection();
        }

        /// <summary>
        /// 表示状態を取得または設定する．
        /// </summary>
        public ViewState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Only drops the reference to the shown frame. In Live state the loading indicator
                // appears until the next upload fetches a frame again.
                _state = value;
                _newImage = null;
            }
        }

        public void ResetProfiler()
        {
            _resetProfiler = true;
        }
        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="pe">GDI描画領域パラメタ</param>
        void Render(PaintEventArgs pe = null)
        {
            try
            {
                // After a plugin change discards the buffer, nothing is drawn until a new frame
                // arrives, so the back buffer is not even cleared.
                if (_shawLastImage)
                {
                    return;
                }

                if (_resetProfiler)
                {
                    BRARERIX.Helper.InStackProfiler.Reset();
                    _resetProfiler = false;
                }

                _renderer.ClearColor = Color.White;
                _renderer.Cls();

                if (State == ViewState.None)
                {
                    _lblZoomInfo.Visible = false;
                    _loadingInfo.Visible = false;
                    _lblStateInfo.Visible = true;

                    _lblStateInfo.Text = this.Name;
                    // Centers the label. In a 400x300 control with a 100x40 label, its top-left
                    // lands at (150, 130).
                    _lblStateInfo.Location = new Point(Size.Width / 2 - _lblStateInfo.Size.Width / 2, Size.Height / 2 - _lblStateInfo.Size.Height / 2);
                    _lblStateInfo.Alpha = 1.0f;

                    MyGui.Render();
                }
                else if (State == ViewState.Wait || (State == ViewState.Live && _newImage == null))
                {
                    _lblZoomInfo.Visible = false;
                    _loadingInfo.Visible = true;
                    _lblStateInfo.Visible = false;
                    _loadingInfo.Location = new Point(Size.Width / 2, Size.Height / 2);
                    MyGui.Render();
                }
                else if (State == ViewState.Live && _newImage != null)
                {
                    _loadingInfo.Visible = false;
                    _lblStateInfo.Visible = false;
                    RenderPlugin.Render(_renderer, this);

                    // Resets the renderer to neutral settings after the plugin draws, so
                    // OverlayUpdate handlers and the GUI start from a known state.
                    _renderer.Filter = FilterMode.NearestNeighbor;
                    _renderer.Blending = BlendMode.SrcAlpha;
                    _renderer.Color = Color.White;
                    _renderer.Alpha = 1.0f;
                    _renderer.Scaling = new SizeF(1.0f, 1.0f);
                    _renderer.Rotation = 0.0f;

                    OnOverlayUpdate(new OverlayUpdateEventArgs() { Renderer = _renderer });
                    MyGui.Render();
                }
            }
            catch (Exception err)
            {
                Util.Log.WriteLine(err.ToString());
            }
        }

        /// <summary>
        /// Draws 19 px bands along the top and left edges, with a tick every 10 px offset by the
        /// band width. Positions that are multiples of 100 get a full-height line. For example, i =
        /// 100 draws from 0 to 19, and i = 110 draws a short tick from 15 to 19.
        /// </summary>
        private void RenderRulers()
        {
            _renderer.Blending = BlendMode.Additive;
            _renderer.Filter = FilterMode.NearestNeighbor;
            _renderer.Alpha = 1.0f;
            _renderer.Color = Color.FromArgb(241, 243, 248);
            _renderer.Origin = new PointF(0, 0);
            _renderer.Scaling = new SizeF(1, 1);
            _renderer.Rotation = 0;
            _renderer.DrawFilledRectangle(0,0, ClientRectangle.Width, 19);
            _renderer.DrawFilledRectangle(0, 0, 19, ClientRectangle.Height);

            _renderer.Color = Color.FromArgb(142, 156, 175);
            _renderer.DrawLine(19, 19, ClientRectangle.Width, 19);
            _renderer.DrawLine(19, 19, 19, ClientRectangle.Height);

            var interval = 10;
            var height = 100;
            for (int i = 0; i < ClientRectangle.Width; i += interval)
            {
                if (i % height == 0)
                {
                    _renderer.DrawLine(19 + i, 0, 19 + i, 19);
                }
                else
                {
                    _renderer.DrawLine(19 + i, 15, 19 + i, 19);
                }
            }
            for (int i = 0; i < ClientRectangle.Height; i += interval)
            {
                if (i % height == 0)
                {
                    _renderer.DrawLine(0, 19+i, 19, 19+i);
                }
                else
                {
                    _renderer.DrawLine(15, 19+i, 19, 19 + i);
                }
            }
        }

        /// <summary>
        /// Runs inside OnRender while _lock is held. If the buffer is null, _newImage keeps its
        /// previous frame, and that frame is uploaded again.
        /// </summary>
        void UpdateImageInternal()
        {
            // 表示用データの取得
            lock (_bufferLock)
            {
                if (_buffer != null)
                {
                    _newImage = _buffer.GetDisplayBuffer();
                }
            }

            if (_newImage != null)
            {
                try
                {
                    // 画像サイズの通知
                    Size s = _newImage.Size;
                    // On a size change, the controller, the plugin and the zoom are refit. With a
                    // client area of 1015x615 and a 1000x1000 frame, propX is 1.0 and propY is
                    // 0.6, so zoom becomes 0.6. ZoomFactor then raises ZoomChanged from within
                    // this render pass.
                    if (_controller.ImageSize != _newImage.Size)
                    {
                        _controller.ImageSize = _newImage.Size;
                        _controller.NotifyResize(ClientRectangle.Size);
                        RenderPlugin.Init(_renderer, this);

                        // ウィンドウに入りやすい倍率をセットする．
                        var propX = (float)(ClientSize.Width - 15) / (float)s.Width;
                        var propY = (float)(ClientSize.Height - 15) / (float)s.Height;
                        var p = Math.Min(propX, propY);
                        ZoomFactor = p;

                    }

                    RenderPlugin.UpdateImageInternal(_renderer, this, _newImage);
                }
                catch (InvalidOperationException)
                {
                    // デバイスが待機状態のときに CopyFromBitmap() を呼び出すと
                    // IvalidOpertationException が出るので，
                    // その時はウィンドウを再初期化要求する．
                    _initRenderer = true;
                }
                catch (MaxTextureSizeException)
                {
                    // A frame larger than the device texture limit is not shown. Recreating the
                    // renderer would not raise the limit, so none is requested.
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Recreates the renderer and flashes the zoom label. OnRender calls it whenever
        /// _initRenderer is set.
        /// </summary>
        public void Init()
        {
            CreateRenderer();

            UpdateZoomTexture();
        }

        /// <summary>
        /// Builds a 16384-byte table of 4-byte entries from 16x16 pixel tiles. Four tiles per row
        /// are read from an image at least 64x64, and each tile's pixel (lsb, x) is written as B,
        /// G, R at lsb*4 + x*64 + y*1024. The fourth byte stays 0. For example, tile y = 5 is read
        /// from (16, 16). The highest index written is 16382.
        /// </summary>
        private byte[] GetLutData(string filename)
        {
            var bitmap = new Bitmap(filename);
            var lut = new byte[16384];
            var srcStride = 1024;
            var destStride = 64;
            var destX = 0;
            var destY = 0;
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    for (int lsb = 0; lsb < 16; lsb++)
                    {
                        var c = bitmap.GetPixel(destX + lsb, destY + x);
                        lut[lsb * 4 + (x * destStride) + y * srcStride] = c.B;
                        lut[lsb * 4 + (x * destStride) + y * srcStride + 1] = c.G;
                        lut[lsb * 4 + (x * destStride) + y * srcStride + 2] = c.R;
                    }
                }
                // Advances to the next tile column and wraps to the next tile row after four
                // tiles.
                destX += 16;
                if (destX >= 64)
                {
                    destX = 0;
                    destY += 16;
                }
            }

            return lut;
        }
        #region IRegion Member

        public Point[] PerspectiveRoi { get; set; }

        public bool PerspectiveRoiEnabled { get; set; }

        /// <summary>
        /// Size of the data as reported by the controller.
        /// </summary>
        public Size DataSize { get { return _controller.DataSize; } }
        /// <summary>
        /// 上下反転を取得または設定する。
        /// </summary>
        public bool VFlip
        {
            get { return _vFlip; }
            // Every set raises DisplayParamsChanged, even when the value does not change.
            set
            {
                _vFlip = value;
                OnDisplayParamsChanged();
            }
        }

        /// <summary>
        /// 左右反転を取得または設定する。
        /// </summary>
        public bool HFlip
        {
            get { return _hFlip; }
            set
            {
                _hFlip = value;
                OnDisplayParamsChanged();
            }
        }

        /// <summary>
        /// スナップする
        /// </summary>
        public System.Drawing.Size SnapSize
        {
            get;
            set;
        }

        #endregion IRegion Member

        public bool RegionEnabled { get; set; }

        public bool ControlEnable { get { return _controlEnable; } set { _controlEnable = value; } }

        /// <param name="invoke"></param>
        public void Redraw(bool invoke = false)
        {
            _renderThread.Update();
        }

        /// <summary>
        /// Switches to Wait state and shows the centered loading indicator until Start is called.
        /// </summary>
        public void End()
        {
            _newImage = null;
            _loadingInfo.Location = new Point(Size.Width / 2, Size.Height / 2);
            _loadingInfo.Visible = true;

            State = ViewState.Wait;
        }

        /// <summary>
        /// Enters Live state with no frame. Render shows the loading indicator until the first
        /// upload provides one.
        /// </summary>
        public void Start()
        {
            _newImage = null;
            _loadingInfo.Visible = false;

            State = ViewState.Live;
        }

        /// <summary>
        /// Stops the render loop. The Disposed handler does the same.
        /// </summary>
        public void Stop()
        {
            if (_renderThread != null)
                _renderThread.Stop();
        }

        /// <param name="img"></param>
        /// <param name="redraw"></param>
        public void UpdateImage(ImageDescriptor img, bool redraw = true)
        {
            if (_updateRenderPlugin)
            {
                return;
            }

            // 表示用データの保存
            lock (_bufferLock)
            {
                if (_buffer != null)
                {
                    if (_buffer.Format != img.Type || _buffer.Width != img.Width || _buffer.Height != img.Height)
                    {
                        _buffer.Dispose();
                        _buffer = null;
                    }
                }
                if (_buffer == null)
                {
                    _buffer = new RingBuffer(img.Size, img.Type);
                }
            }
            // The frame is copied into a free ring-buffer slot. Pushing that slot makes it what
            // GetDisplayBuffer later returns.
            ImageDescriptor imgous = _buffer.GetFreeBuffer();
            if (imgous != null)
            {
                imgous._Fill(img);
            }
            _buffer.PushBuffer(imgous);

            // A new frame ends the blank period that began with a plugin change.
            _shawLastImage = false;

            _updateTexture = true;
        }

        #region IRenderable Members

        /// <summary>
        /// A copy of the controller's drawing origin.
        /// </summary>
        public PointF Origin { get { return new PointF(_controller.DrawingOrigin.X, _controller.DrawingOrigin.Y); } }

        public int Angle
        {
            get
            {
                return _controller.Angle;
            }
            set
            {
                _controller.Angle = value;
            }
        }

        public float ZoomFactor
        {
            get
            {
                return _controller.ZoomFactor;
            }
            // Sets the controller's zoom, flashes the zoom label and raises ZoomChanged on the
            // calling thread.
            set
            {
                _controller.ZoomFactor = value;
                UpdateZoomTexture();

                if (ZoomChanged != null)
                    ZoomChanged(this, new EventArgs());
            }
        }

        #endregion

        // デバイスが補足中であるかどうかを示す．
        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            // Only a change from false to true starts the progress: the bar resets to 0, is shown,
            // and a new timer ticks every 30 ms. Setting true again while already waiting does
            // nothing. Setting false always hides the bar and disposes the timer.
            set
            {
                if (!_isWaiting && value)
                {
                    _isWaiting = value;

                    _progressAutoFocus.Value = 0;
                    _progressAutoFocus.Visible = true;

                    _waittimer = new System.Threading.Timer((o) =>
                    {
                        OnUpdateAutofocusProgress();
                    });

                    _waittimer.Change(0, 30);

                }
                else if (!value)
                {
                    _isWaiting = value;

                    _progressAutoFocus.Visible = false;
                    if (_waittimer != null)
                    {
                        _waittimer.Dispose();
                        _waittimer = null;
                    }

                }
            }
        }

        /// <summary>
        /// Advances the bar by one each tick and keeps it centered horizontally, 75 px above the
        /// vertical center.
        /// </summary>
        void OnUpdateAutofocusProgress()
        {
            _progressAutoFocus.Value++;
            var p = new PointF(Size.Width / 2.0f, Size.Height / 2.0f);
            _progressAutoFocus.Location = new Point((int)(Size.Width / 2.0f - _progressAutoFocus.Size.Width / 2), (int)(Size.Height / 2.0f) - 75);
        }

        /// <summary>
        /// ピクセル単位の絶対位置の範囲をマスター比率に変換する．
        /// </summary>
        /// <param name="pixelRect">絶対位置の範囲</param>
        public RectangleF RectAbsoluteToRelative(RectangleF pixelRect)
        {
            var angle = Angle;
            var zoom = ZoomFactor;
            var v = new RectangleF(0, 0, Size.Width, Size.Height);
            float imageWidth = (angle == 0 || angle == 180) ? _controller.ImageSize.Width : _controller.ImageSize.Height;
            float imageHeight = (angle == 0 || angle == 180) ? _controller.ImageSize.Height : _controller.ImageSize.Width;
            imageWidth *= zoom;
            imageHeight *= zoom;
            var ostX = (float)(v.Width - 3) / 2.0f - imageWidth / 2;
            var ostY = (float)(v.Height - 3) / 2.0f - imageHeight / 2;
            var stX = (pixelRect.Left - ostX) / imageWidth;
            var stY = (pixelRect.Top - ostY) / imageHeight;
            var edX = stX + pixelRect.Size.Width / imageWidth;
            var edY = stY + pixelRect.Size.Height / imageHeight;
            return new RectangleF(stX, stY, (edX - stX), (edY - stY));
        }

        public PointF DrawingOrigin { get { return _controller.DrawingOrigin; } }

        public Size ImageSize { get { return _controller.ImageSize; } }

        /// <summary>
        /// ピクセル単位の絶対位置をマスター比率に変換する．
        /// </summary>
        /// <param name="p">絶対位置</param>
        public PointF PointAbsoluteToRelative(PointF p)
        {
            var angle = _controller.Angle;
            var zoom = _controller.ZoomFactor;
            var v = new RectangleF(0, 0, Size.Width, Size.Height);
            float imageWidth = (angle == 0 || angle == 180) ? _controller.ImageSize.Width : _controller.ImageSize.Height;
            float imageHeight = (angle == 0 || angle == 180) ? _controller.ImageSize.Height : _controller.ImageSize.Width;
            imageWidth *= zoom;
            imageHeight *= zoom;
            var ostX = (float)(v.Width - 3) / 2.0f - imageWidth / 2;
            var ostY = (float)(v.Height - 3) / 2.0f - imageHeight / 2;
            var stX = (p.X - ostX) / imageWidth;
            if (stX < 0.0f)
            {
                stX = 0.0f;
            }
            else if (stX > 1.0f)
            {
                stX = 1.0f;
            }
            var stY = (p.Y - ostY) / imageHeight;
            if (stY < 0.0f)
            {
                stY = 0.0f;
            }
            else if (stY > 1.0f)
            {
                stY = 1.0f;
            }
            return new PointF(stX, stY);
        }

        /// <summary>
        /// 表示位置を計算する
        /// ウィンドウのデータ位置をウィンドウのスクリーン位置に変換
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public PointF WindowPointFromDataPoint(PointF p)
        {
            return _controller.WindowPointFromDataPoint(p);
        }

        /// <summary>
        /// 画面位置から表示位置を計算
        /// </summary>
        /// <param name="windowPoint"></param>
        /// <returns></returns>
        public PointF DataPointFromWindowPoint(PointF windowPoint)
        {
            return _controller.DataPointFromWindowPoint(windowPoint);
        }

        /// <summary>
        /// Called on each timer tick. It lowers alpha by 0.05, so a label at full opacity
        /// disappears after 20 ticks. The text is zoom truncated to a whole percent, so 0.833 shows
        /// as 83%. The label is sized to the text plus 42x12 and centered, which is why it is
        /// offset by half of each amount.
        /// </summary>
        private void OnUpdateZoomInfo()
        {
            _lblZoomInfo.Alpha = Math.Max(0.0f, _lblZoomInfo.Alpha - 0.05f);
            if (_lblZoomInfo.Alpha > 0.0f)
            {
                _lblZoomInfo.Text = ((int)(ZoomFactor * 100.0f)).ToString() + "%";
                var sz = _lblZoomInfo.TextSize;
                _lblZoomInfo.Location = new Point(Size.Width / 2 - (int)sz.Width / 2 - 21, Size.Height / 2 - (int)sz.Height / 2 - 6);
                _lblZoomInfo.Size = new Size((int)sz.Width + 42, (int)sz.Height + 12);
                _lblZoomInfo.Visible = true;
            }
            else if (_lblZoomInfo.Visible)
            {
                _lblZoomInfo.Visible = false;
            }
        }

        /// <summary>
        /// Creates the overlay widgets on a DPI-scaled panel at layer 10000, with mouse events
        /// disabled so input reaches the control. The zoom label starts fully transparent and stays
        /// hidden until the first zoom change. The progress value set here is reset to 0 when
        /// waiting starts.
        /// </summary>
        void InitializeOverlay()
        {
            _scrollZoomPanel = new MyPanel();
            _scrollZoomPanel.Location = new Point(0, 0);
            _scrollZoomPanel.Size = new Size((int)(2500 * DPI.ScalingFactor), (int)(2500 * DPI.ScalingFactor));
            _scrollZoomPanel.Name = "ScrollZoomLayer";
            _scrollZoomPanel.Layer = 10000;

            _lblZoomInfo = new MyLabel("dassdfsdfsdfsdf");
            _lblZoomInfo.Visible = true;
            _lblZoomInfo.BackColor = Color.FromArgb(150, 50, 50, 50);
            _lblZoomInfo.Color = Color.FromArgb(255, 255, 255);
            _lblZoomInfo.BorderEnabled = true;
            _lblZoomInfo.BorderColor = Color.FromArgb(150, 255, 255, 255);
            _lblZoomInfo.BorderWidth = 1.0f;
            _lblZoomInfo.AutoSize = false;
            _lblZoomInfo.Font = new Font("Arial", 14.0f * DPI.ScalingFactor, FontStyle.Regular);
            _lblZoomInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblZoomInfo.Size = new Size((int)(250 * DPI.ScalingFactor), (int)(50 * DPI.ScalingFactor));
            _lblZoomInfo.Alpha = 0.0f;
            _lblZoomInfo.MouseEventsEnabled = false;
            _lblZoomInfo.Parent = _scrollZoomPanel;

            _progressAutoFocus = new MyProgressBar("Autofocus");
            _progressAutoFocus.Location = new Point(20, 20);
            _progressAutoFocus.Visible = false;
            _progressAutoFocus.BackColor = Color.FromArgb(120, 50, 50, 50);
            _progressAutoFocus.Color = Color.FromArgb(255, 255, 255);
            _progressAutoFocus.BorderEnabled = true;
            _progressAutoFocus.BorderColor = Color.FromArgb(180, 255, 255, 255);
            _progressAutoFocus.BorderWidth = 2.0f;
            _progressAutoFocus.Size = new Size((int)(150 * DPI.ScalingFactor), (int)(25 * DPI.ScalingFactor));
            _progressAutoFocus.Value = 50;
            _progressAutoFocus.MouseEventsEnabled = false;
            _progressAutoFocus.Parent = _scrollZoomPanel;

            _loadingInfo = new LoadingInfo();
            _loadingInfo.Location = new Point(20, 20);
            _loadingInfo.Visible = false;
            _loadingInfo.MouseEventsEnabled = false;
            _loadingInfo.Parent = _scrollZoomPanel;

            _lblStateInfo = new MyLabel(string.Empty);
            _lblStateInfo.Visible = true;
            _lblStateInfo.Padding = new Padding(10);
            _lblStateInfo.BackColor = Color.FromArgb(255, 64, 64, 64);
            _lblStateInfo.Color = Color.White;
            _lblStateInfo.BorderEnabled = true;
            _lblStateInfo.BorderColor = Color.FromArgb(255, 255, 255, 255);
            _lblStateInfo.BorderWidth = 1.0f;
            _lblStateInfo.AutoSize = true;
            _lblStateInfo.Font = new Font("Arial", 12.0f * DPI.ScalingFactor, FontStyle.Regular);
            _lblStateInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblStateInfo.Alpha = 1.0f;
            _lblStateInfo.MouseEventsEnabled = false;
            _lblStateInfo.Parent = _scrollZoomPanel;
        }

        /// <summary>
        /// Makes the zoom label fully opaque. OnUpdateZoomInfo then fades it and updates its text.
        /// </summary>
        void UpdateZoomTexture()
        {
            _lblZoomInfo.Alpha = 1.0f;
        }

        /// <summary>
        /// Locks both bitmaps over the destination's area and passes the native copy each bitmap's
        /// own stride. It unlocks them in the reverse order of locking.
        /// </summary>
        unsafe void FillBuffer(Bitmap src, Bitmap dst)
        {
            var width = dst.Width;
            var height = dst.Height;

            var dLock = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, src.PixelFormat);
            var dDisplay = dst.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, dst.PixelFormat);

            byte* pSrc = (byte*)dLock.Scan0.ToPointer();
            byte* pDest = (byte*)dDisplay.Scan0.ToPointer();
            NativeMethods.fillBuffer((byte*)pSrc, (byte*)pDest, src.Width, src.Height, dLock.Stride, dDisplay.Stride);

            dst.UnlockBits(dDisplay);
            src.UnlockBits(dLock);
        }

        /// <summary>
        /// Same copy as FillBuffer, but the destination is the image descriptor's pixel data.
        /// Disposing that data object at the end of the using block releases it.
        /// </summary>
        unsafe void FillBuffer2(Bitmap src, ImageDescriptor dst)
        {
            var width = dst.Width;
            var height = dst.Height;

            using (var imgData = dst.GetImageData(ImageLockMode.ReadOnly, false))
            {
                var dLock = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, src.PixelFormat);

                byte* pSrc = (byte*)dLock.Scan0.ToPointer();
                byte* pDest = (byte*)((IntPtr)imgData.Scan0).ToPointer();
                NativeMethods.fillBuffer((byte*)pSrc, (byte*)pDest, src.Width, src.Height, dLock.Stride, imgData.Stride);

                src.UnlockBits(dLock);
            }

        }

        /// <summary>
        /// Releases designer components and the tick timer. Setting IsWaiting to false disposes the
        /// progress timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The self-arming timer and the progress timer would otherwise keep running after
                // the control is gone; the Disposed handler stops the render thread.
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                IsWaiting = false;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enables double buffering for the designer. CreateRenderer disables it before binding a
        /// renderer.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.DoubleBuffered = true;
            this.Name = "ScrollZoomWindow";
            this.ResumeLayout(false);
        }
    }
}
