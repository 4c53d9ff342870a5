/*
 * Plays the current video file on a SurfaceView and shows a confirm overlay when playback ends.
 * When the surface is created it builds a MediaPlayer bound to it, starts asynchronous preparation
 * and shows a thumbnail of the file as background; when the surface is destroyed the player is
 * released. PlayVideo and PauseVideo act on that player, so they must run between those two
 * callbacks, and Start only after preparation finishes. Completion shows the confirm frame and all
 * its children and sets PlayerCompleted.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Media.Session;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Timers;

namespace ElraTia.Droid.Customs.Views
{
    public sealed class PlaybackSurfaceView : SurfaceView, ISurfaceHolderCallback
    {
        public bool IsPlaying { get; set; }
        public bool PlayerCompleted { get; set; }

        private readonly FrameLayout _frameLayoutVideoConfirm;
        private MediaPlayer _player;
        private ISurfaceHolder _holder;

        public PlaybackSurfaceView(Context context, FrameLayout frameLayoutVideoConfirm) : base(context)
        {
            _frameLayoutVideoConfirm = frameLayoutVideoConfirm;
            _holder = Holder;
            _holder.AddCallback(this);
        }

        private void PlayerOnCompletion(object sender, EventArgs eventArgs)
        {
            _frameLayoutVideoConfirm.Visibility = ViewStates.Visible;
            _frameLayoutVideoConfirm.Invalidate();

            // Each child is made visible and posted for redraw too, because the frame's own
            // visibility leaves each child's setting as it was.
            for (int i = 0; i < _frameLayoutVideoConfirm.ChildCount; i++)
            {
                View child = _frameLayoutVideoConfirm.GetChildAt(i);
                child.Visibility = ViewStates.Visible;
                child.PostInvalidate();
            }

            RequestLayout();
            PlayerCompleted = true;
        }

        public void PlayVideo()
        {
            // The thumbnail background is replaced with the Foreground drawable as playback
            // starts.
            Background = Foreground;
            _player.Start();
            // IsPlaying is read once here and is not updated on pause or completion.
            IsPlaying = _player.IsPlaying;
            PlayerCompleted = false;
        }

        public void PauseVideo()
        {
            _player.Pause();
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
            
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            _holder = holder;
            // A new player per created surface pairs with the release in SurfaceDestroyed.
            _player = new MediaPlayer();
            _player.SetDisplay(_holder);
 
            try
            {
                _player.SetDataSource(Context, Android.Net.Uri.Parse(App.VideoPath + "/" + App.FileName + ".mp4"));

                // Audio attributes apply only when set before preparation starts.
                AudioAttributes audioAttributes = new AudioAttributes.Builder()
                        .SetLegacyStreamType(Stream.Music)
                        .Build();
 
                _player.SetAudioAttributes(audioAttributes);
                _player.PrepareAsync();
                _player.SetScreenOnWhilePlaying(true);
                _player.Completion += PlayerOnCompletion;
 
            }
            catch (Exception ex)
            {
                // Setup errors are only logged, and the thumbnail below is still set.
                Android.Util.Log.Error("PlaybackSurfaceView", "Error: " + ex.Message);
            }

            BitmapDrawable background = new BitmapDrawable(ThumbnailUtils.CreateVideoThumbnail(App.VideoPath + "/" + App.FileName + ".mp4", ThumbnailKind.FullScreenKind));
            Background = background;
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            _player.Release();
            _player = null;
        }
    }
}
