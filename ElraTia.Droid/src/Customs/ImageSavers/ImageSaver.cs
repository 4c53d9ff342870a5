/*
 * Writes a byte array to a file as a Runnable, so the write can be posted to a thread or handler
 * instead of running inline.
 */
using Java.IO;

namespace ElraTia.Droid.Customs.ImageSavers
{
    public class ImageSaver : Java.Lang.Object, Java.Lang.IRunnable
    {
        byte[] _bytes;
        File _file;

        public ImageSaver(byte[] bytes, File file)
        {
            _bytes = bytes;
            _file = file;
        }

        public void Run()
        {
            using (var output = new FileOutputStream(_file))
            {
                // Write errors are printed and swallowed, so Run returns normally either way.
                try
                {
                    output.Write(_bytes);
                }
                catch (IOException e)
                {
                    e.PrintStackTrace();
                }
            }
        }
    }

}
