/*
 * Ends an active video recording when the phone starts ringing, then calls the video service's
 * StartNextActivity. Any other call state does nothing beyond the base class call.
 */
using Android.Content;
using Android.Telephony;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class CallStateListener : PhoneStateListener
    {
        private readonly Context _context;
        private readonly IVideoService _videoService;

        public CallStateListener(Context context, IVideoService videoService)
        {
            _context = context;
            _videoService = videoService;
        }

        public override void OnCallStateChanged(CallState state, string incomingNumber)
        {
            base.OnCallStateChanged(state, incomingNumber);
            switch (state)
            {
                case CallState.Ringing:
                    // Only a running recording is stopped. A ring while the camera is merely
                    // previewing leaves the service untouched.
                    if (_videoService.IsRecording())
                    {
                        _videoService.StopRecording();
                        _videoService.StartNextActivity();
                    }
                    break;
            }
        }
    }
}
