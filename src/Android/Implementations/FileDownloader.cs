/*
 * Downloads the bytes at a URL, using HttpClient on API 24 and later and WebClient on older
 * levels.
 */
using Android;
using Android.OS;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SylaFen.Abstractions;
using Xamarin.Essentials;

namespace SylaFen.Android.Implementations
{
    public class FileDownloader : IFileDownloader
    {
        /// <summary>
        /// The two branches report failure differently: HttpClient lets request exceptions reach
        /// the caller, while the WebClient continuation catches a faulted download and the method
        /// returns null.
        /// </summary>
        public async Task<byte[]> DownloadFile(string url)
        {
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                using (var client = new HttpClient()) { 

                return await client.GetByteArrayAsync(url);
                }
            } else
            {
                byte[] result = null;
                using var webClient = new WebClient();

                await webClient
                .DownloadDataTaskAsync(new Uri(url))
                .ContinueWith((Task<byte[]> data) =>
                {
                    if (data.IsFaulted)
                    {
                        result = null;
                        return;
                    }

                    result = data.Result;
                });

                return result;
            }
        }
    }
}
