// Stand-in for WpfAnimatedGif (ImageBehavior, ImageAnimationController): plain stand-in. The attached
// AnimatedSource decodes a GIF's frames, draws each over the ones before at its offset, and plays them in the
// Image at the frame delays, looping; a source that is not a GIF is shown as it is.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

[assembly: XmlnsPrefix("http://wpfanimatedgif.codeplex.com", "gif")]
[assembly: XmlnsDefinition("http://wpfanimatedgif.codeplex.com", "WpfAnimatedGif")]

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, OnAnimatedSourceChanged));

        private static readonly DependencyProperty AnimationControllerProperty = DependencyProperty.RegisterAttached(
            "AnimationController", typeof(ImageAnimationController), typeof(ImageBehavior), new PropertyMetadata(null));

        public static readonly RoutedEvent AnimationLoadedEvent = EventManager.RegisterRoutedEvent(
            "AnimationLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageBehavior));

        public static ImageSource GetAnimatedSource(Image obj) => (ImageSource)obj.GetValue(AnimatedSourceProperty);

        public static void SetAnimatedSource(Image obj, ImageSource value) => obj.SetValue(AnimatedSourceProperty, value);

        public static void AddAnimationLoadedHandler(Image image, RoutedEventHandler handler) => image.AddHandler(AnimationLoadedEvent, handler);

        public static void RemoveAnimationLoadedHandler(Image image, RoutedEventHandler handler) => image.RemoveHandler(AnimationLoadedEvent, handler);

        /// <summary>
        /// The controller of the animation playing in the image, or null before a GIF has been loaded into it.
        /// </summary>
        public static ImageAnimationController GetAnimationController(Image image) => (ImageAnimationController)image.GetValue(AnimationControllerProperty);

        private static void OnAnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Image image)
            {
                return;
            }

            image.ApplyAnimationClock(Image.SourceProperty, null);
            image.SetValue(AnimationControllerProperty, null);
            var source = e.NewValue as ImageSource;
            image.Source = source;

            var animation = source == null ? null : CreateAnimation(source);
            if (animation == null)
            {
                return;
            }

            var clock = animation.CreateClock();
            image.ApplyAnimationClock(Image.SourceProperty, clock);
            image.SetValue(AnimationControllerProperty, new ImageAnimationController(clock));
            image.RaiseEvent(new RoutedEventArgs(AnimationLoadedEvent, image));
        }

        private static ObjectAnimationUsingKeyFrames CreateAnimation(ImageSource source)
        {
            var decoder = Decode(source);
            if (decoder == null || decoder.Frames.Count < 2)
            {
                return null;
            }

            // Always loops forever; WpfAnimatedGif by default repeats as many times as the GIF's
            // own loop count gives.
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            var width = decoder.Frames[0].PixelWidth;
            var height = decoder.Frames[0].PixelHeight;
            if (decoder.Metadata is BitmapMetadata gifMetadata)
            {
                width = Read(gifMetadata, "/logscrdesc/Width", width);
                height = Read(gifMetadata, "/logscrdesc/Height", height);
            }

            BitmapSource previous = null;
            var time = TimeSpan.Zero;
            foreach (var frame in decoder.Frames)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    // Each frame is drawn over the whole last composed frame whatever its disposal
                    // method, whereas WpfAnimatedGif clears or restores the area as the frame's
                    // disposal method asks.
                    if (previous != null)
                    {
                        context.DrawImage(previous, new Rect(0, 0, width, height));
                    }

                    context.DrawImage(frame, new Rect(Read(metadata, "/imgdesc/Left", 0), Read(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight));
                }

                var composed = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                composed.Render(visual);
                composed.Freeze();
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));
                previous = composed;

                // The delay is in hundredths of a second; browsers show 0 as 100 ms.
                var delay = Read(metadata, "/grctlext/Delay", 0);
                time += TimeSpan.FromMilliseconds(delay == 0 ? 100 : delay * 10);
            }

            animation.Duration = time;
            return animation;
        }

        private static GifBitmapDecoder Decode(ImageSource source)
        {
            try
            {
                switch (source)
                {
                    case BitmapImage { UriSource: not null } bitmap:
                        var uri = bitmap.BaseUri != null && !bitmap.UriSource.IsAbsoluteUri ? new Uri(bitmap.BaseUri, bitmap.UriSource) : bitmap.UriSource;
                        return new GifBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    case BitmapImage { StreamSource: not null } bitmap:
                        bitmap.StreamSource.Position = 0;
                        return new GifBitmapDecoder(bitmap.StreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    case BitmapFrame frame when frame.Decoder is GifBitmapDecoder gif:
                        return gif;
                    default:
                        return null;
                }
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is FileFormatException || ex is IOException)
            {
                // Not a GIF: the source is shown as a still image.
                return null;
            }
        }

        private static int Read(BitmapMetadata metadata, string query, int fallback)
        {
            try
            {
                var value = metadata?.GetQuery(query);
                return value == null ? fallback : Convert.ToInt32(value);
            }
            catch (NotSupportedException)
            {
                return fallback;
            }
        }
    }

    public class ImageAnimationController
    {
        private readonly AnimationClock _clock;

        internal ImageAnimationController(AnimationClock clock)
        {
            _clock = clock;
        }

        public void Play()
        {
            _clock.Controller?.Resume();
        }

        public void Pause()
        {
            _clock.Controller?.Pause();
        }
    }
}
