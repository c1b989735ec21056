using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility {
    /// <summary>
    /// Represents an image that, by default, will load a
    /// reduced down version of an image to save memory.
    ///
    /// Since we don't know image size until after it is loaded,
    /// this works in two steps: measure the image if measure
    /// constraints are set to infinity. Else, resize the image
    /// following measure constraints.
    /// </summary>
    public class AdaptiveImage : Image {
        /// <summary>
        /// Used internally to pass along values to Dispatcher.
        /// </summary>
        private struct ReloadArgs {
            public Int32 renders;
            public Size  size;
            public Matrix m;
        }
        #region One-Includes
        public static readonly DependencyProperty  SourceUriProperty =
                        DependencyProperty.Register(
                             "SourceUri",
                             typeof(Uri),
                             typeof(AdaptiveImage),
                             new FrameworkPropertyMetadata(
                                   null, //default value
                                   FrameworkPropertyMetadataOptions.AffectsMeasure,
                                   new PropertyChangedCallback(AdaptiveImage.OnMyChanged)));

        /// <summary>
        /// We hold on to presented size for zooming.
        /// </summary>
        private Size old;
        /// <summary>
        /// If a difference of more than thresh (1-new/old) will force a reload
        /// <summary>
        private double thresh;
        private Matrix mat;
        private double ratio;
        private int nRenders;
        /// <summary>
        /// Only the last re-render request should go through.
        /// </summary>
        #endregion One-Includes

        public  AdaptiveImage () {
            old = Size.Empty;
            thresh = 0.2;
            nRenders = 0;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }
        /// <summary>
        /// Gets and sets the threshold. If a difference of more than this value (1-new/old) it will
        /// force a reload. If you are sure that the target size will not vary much set this to a higher
        /// value. For example, if you are scrolling through images set this to Double.PositiveInfinity.
        public Double UpdateThreshold {
            get {
                return this.thresh;
            }
            set {
                this.thresh = value;
            }
        }
        public Uri SourceUri {
            get {
                return (Uri) GetValue(SourceUriProperty);
            }
            set {
                SetValue(SourceUriProperty, value);
                old = Size.Empty;
            }
        }
        /// <summary>
        /// Implementation of the layout's Measurement Override. Sets passed as MaxWidth/MaxHeight.
        /// </summary>
        /// <param name="constraint">The size at which to constraint.</param>
        /// <returns>The constrained size. (updated old)</returns>
        protected override Size MeasureOverride (Size constraint) {
            // assume affine 2D x,y->ax+by+c
            Matrix t = Matrix.Identity;

            if (IsDescendantOf(Application.Current.MainWindow)) {
                var trans = TransformToVisual(Application.Current.MainWindow);

                if (trans is MatrixTransform) {
                    t = ((MatrixTransform) trans).Matrix;
                }
            }
            if (old == Size.Empty) {
                return ReloadImage(constraint, t, this.nRenders);
            }
            if (Double.IsInfinity(constraint.Width) && Double.IsInfinity(constraint.Height)) {
                constraint = old; // measure the loaded image
            }
            Size reality = Size.Empty;

            if (constraint.Height * this.ratio > constraint.Width) {
                reality = new Size(constraint.Width, constraint.Width / this.ratio);
            } else {
                reality = new Size(constraint.Height * this.ratio, constraint.Height);
            }
            lock (this) {
                if (Math.Max(Math.Abs(1 - (reality.Height * t.M22) / ((BitmapImage) this.Source).PixelHeight),
                             Math.Abs(1 - (reality.Width * t.M11) / ((BitmapImage) this.Source).PixelWidth)) > this.thresh) {
                    this.nRenders++;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                        new DispatcherOperationCallback(
                        arg => {
                            ReloadImage(constraint, t, (Int32) arg);
                            return null;
                        }),
                        this.nRenders);
                }
            }
            return reality;
        }

        private void OnTickImageReload (object sender, EventArgs e) {
            DispatcherTimer d = (DispatcherTimer) sender;

            d.Stop();
            d.Tick -= this.OnTickImageReload;
            var rArgs = (ReloadArgs) d.Tag;
            ReloadImage(rArgs.size, rArgs.m, rArgs.renders);
        }

        protected static void OnMyChanged (DependencyObject objDObj, DependencyPropertyChangedEventArgs e) {
            if (e.Property == SourceUriProperty) {
                objDObj.SetValue(e.Property, e.NewValue);
                ((AdaptiveImage) objDObj).old = Size.Empty;
            }
        }
        /// <summary>
        /// Does the actual work of reloading image after it has discovered final size.
        /// </summary>
        /// <param name="s">Any size, like from MeasureOverride</param>
        /// <returns>The size that the image is loaded with.</returns>
        public Size ReloadImage (Size s, Matrix t, Int32 renderReq) {
            lock (this) {
                if (this.nRenders != renderReq) {
                    return s; /* request outdated */
                }
                if (this.SourceUri == null) {
                    Source = null;
                    return Size.Empty;
                }
                mat = t;
                Int32 width = double.IsInfinity(s.Width) ? -1 : (Int32) s.Width;
                Int32 height = double.IsInfinity(s.Height) ? -1 : (Int32) s.Height;

                //should match the resizing logic in measure override;
                var bi = new BitmapImage();

                try {
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.None;
                    bi.UriSource = this.SourceUri;
                    if (height > 0) {
                        bi.DecodePixelHeight = (Int32) (height * t.M22);
                    }
                    if (width > 0) {
                        bi.DecodePixelWidth = (Int32) (width * t.M11);
                    }
                    bi.EndInit();
                    bi.Freeze();
                    this.old = new Size(bi.PixelWidth/(width > 0 ? t.M11 : t.M22), bi.PixelHeight/(height > 0 ? t.M22 : t.M11));
                    if (Double.IsInfinity(this.old.Width) || Double.IsInfinity(this.old.Height)) {
                        this.old.Height = height;
                        this.old.Width = width;
                    }
                    ratio = old.Width / old.Height;
                } catch (IOException ex) {
                    this.old = Size.Empty;
                    SetValue(SourceUriProperty, null);
                    bi = null;

                    Boolean rethrow = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                    if (rethrow) {
                        throw;
                    }
                }
                Source = bi;
                return this.old;
            }
        }
    }
}
