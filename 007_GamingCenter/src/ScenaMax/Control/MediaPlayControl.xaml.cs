/*
 * Plays two clips side by side, cinema.mp4 and cinema_effect.mp4 from the Resource\Media folder
 * under the application base directory, in either a monitor panel or a normal panel. ChangeLayout
 * shows one panel and collapses the other. Play loads and starts the media pair chosen by its
 * flag, so callers should pass the same flag to both methods to hear and see the visible pair.
 * Stop halts and clears both pairs, whichever one was playing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GamingCenter.ScenaMax.Control
{
    /// <summary>
    /// MediaPlayControl.xaml 的互動邏輯
    /// </summary>
    public partial class MediaPlayControl : UserControl
    {
        public MediaPlayControl()
        {
            this.InitializeComponent();
        }

        public void ChangeLayout(bool isMonitor)
        {
            if (isMonitor)
            {
                this.GamingMonitorPanel.Visibility = Visibility.Visible;
                this.NormalPanel.Visibility = Visibility.Collapsed;
                return;
            }

            this.GamingMonitorPanel.Visibility = Visibility.Collapsed;
            this.NormalPanel.Visibility = Visibility.Visible;
        }

        public void Play(bool isMonitor)
        {
            if (isMonitor)
            {
                // AppDomain.CurrentDomain.BaseDirectory normally ends in a separator, so plain
                // concatenation gives a full file path.
                this.CinemaOriginalMediaM.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Media\cinema.mp4", UriKind.RelativeOrAbsolute);
                this.CinameEffectMediaM.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Media\cinema_effect.mp4", UriKind.RelativeOrAbsolute);
                this.CinemaOriginalMediaM.Play();
                this.CinameEffectMediaM.Play();
            }
            else
            {
                this.CinemaOriginalMedia.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Media\cinema.mp4", UriKind.RelativeOrAbsolute);
                this.CinameEffectMedia.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Media\cinema_effect.mp4", UriKind.RelativeOrAbsolute);
                this.CinemaOriginalMedia.Play();
                this.CinameEffectMedia.Play();
            }
        }

        public void Stop()
        {
            this.CinemaOriginalMediaM.Stop();
            this.CinameEffectMediaM.Stop();
            // Clearing Source after stopping unloads each clip, and the next Play assigns a fresh
            // source.
            this.CinemaOriginalMediaM.Source = null;
            this.CinameEffectMediaM.Source = null;
            this.CinemaOriginalMedia.Stop();
            this.CinameEffectMedia.Stop();
            this.CinemaOriginalMedia.Source = null;
            this.CinameEffectMedia.Source = null;
        }

    }

}
