// Stand-in for UnityEngine.Networking: a request reads the file its file:// URI names; the audio
// handler decodes MP3 with NLayer.
using System;
using System.IO;
using NLayer;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            Success,
            ConnectionError
        }

        internal string uri;
        internal byte[] data;

        public Result result { get; private set; }

        public string error { get; private set; }

        // Reads the file at once; its waiting coroutine resumes on the next frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                data = File.ReadAllBytes(new Uri(uri).LocalPath);
                result = Result.Success;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { uri = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        // Gives null where the data is not MP3.
        public static AudioClip GetContent(UnityWebRequest www)
        {
            try
            {
                var mpeg = new MpegFile(new MemoryStream(www.data));
                var buffer = new float[4096];
                long samples = 0;
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    samples += read;
                var name = Path.GetFileNameWithoutExtension(new Uri(www.uri).LocalPath);
                return new AudioClip { name = name, length = (float)samples / mpeg.Channels / mpeg.SampleRate };
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }
    }
}
