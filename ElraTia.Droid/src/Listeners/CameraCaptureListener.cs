/*
 * Runs the still-capture sequence for the picture service, reading focus and exposure states from
 * each capture result. Both partial and full results go through Process, which acts according to
 * the service's State and then either captures, starts a precapture, or moves to the next waiting
 * state.
 */
using Android.Hardware.Camera2;

using ElraTia.Droid.Enums;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        private readonly IPictureService _service;

        public CameraCaptureListener(IPictureService service)
        {
            _service = service;
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            Process(result);
        }

        public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
        {
            Process(partialResult);
        }

        private void Process(CaptureResult result)
        {
            // States without a case, such as StatePictureTaken, ignore every result.
            switch (_service.State)
            {
                case EnumCameraState.StateWaitingLock:
                    // A null focus state means the result carries no autofocus information, so the
                    // picture is captured straight away.
                    var afState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAfState);

                    if (afState == null)
                    {
                        _service.CaptureStillPicture();
                    }
                    else if ((4 == afState.IntValue()) || (5 == afState.IntValue()))
                    {
                        // With focus in state 4 or 5, a null or Converged exposure captures at
                        // once; any other exposure state asks the service to run a precapture
                        // first.
                        var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);

                        if (aeState == null || aeState.IntValue() == (int)EnumCameraAeState.Converged)
                        {
                            // State changes before capturing, so results still arriving in this
                            // state cannot start a second capture.
                            _service.State = EnumCameraState.StatePictureTaken;
                            _service.CaptureStillPicture();
                        }
                        else
                        {
                            _service.RunPrecaptureSequence();
                        }
                    }
                    break;
                case EnumCameraState.StateWaitingPrecapture:
                    var aState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);

                    // A null, Precapture or FlashRequired exposure state moves to waiting for the
                    // precapture to end; anything else keeps waiting here.
                    if (aState == null ||
                        aState.IntValue() == (int)EnumCameraAeState.Precapture ||
                        aState.IntValue() == (int)EnumCameraAeState.FlashRequired)
                    {
                        _service.State = EnumCameraState.StateWaitingNonPrecapture;
                    }
                    break;
                case EnumCameraState.StateWaitingNonPrecapture:
                    var state = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);

                    // Once exposure reports anything but Precapture, or no state, the picture is
                    // taken.
                    if (state == null || state.IntValue() != (int)EnumCameraAeState.Precapture)
                    {
                        _service.State = EnumCameraState.StatePictureTaken;
                        _service.CaptureStillPicture();
                    }
                    break;
            }
        }
    }
}
