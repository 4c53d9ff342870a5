/*
 * Starts a MediaPlayer as soon as it has finished preparing, so playback needs no separate start
 * call.
 */
using System;
using Android.Content;
using Android.Media;

namespace ElraTia.Droid.Listeners
{
    public class PlayerPreparedListener : Java.Lang.Object, MediaPlayer.IOnPreparedListener, IDisposable
    {
        public PlayerPreparedListener()
        {
        }

        public void OnPrepared(MediaPlayer mp)
        {
            mp.Start();
        }
    }
}
