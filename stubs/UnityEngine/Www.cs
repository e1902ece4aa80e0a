// Stand-in for Unity's WWW and WWWForm: real HTTP requests (HttpClient) to the address given,
// finished in the background; isDone turns true when the answer is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        internal HttpContent Content()
        {
            return new FormUrlEncodedContent(fields);
        }
    }

    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private readonly Task task;
        private byte[] result;
        private string errorText;

        public string url { get; private set; }

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = form == null
                        ? await client.GetAsync(url)
                        : await client.PostAsync(url, form.Content());
                    result = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
            });
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return isDone && result != null ? result : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>
        /// Always a new blank 2×2 texture in this stub, not the downloaded image as in Unity.
        /// </summary>
        public Texture2D texture
        {
            get { return new Texture2D(2, 2); }
        }

        /// <summary>
        /// Ignores both arguments and the downloaded data, unlike Unity, which builds the clip from
        /// the answer.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            return new AudioClip { name = url };
        }

        /// <summary>
        /// Empty in this stub; Unity's Dispose also stops a download that is still running.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
