using System.Net;

namespace Parking_Assistant
{
    public static class Global
    {
        /// <summary>
        /// 从指定的url下载数据; failures are thrown to the caller
        /// </summary>
        public static byte[] Download(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }
    }
}
