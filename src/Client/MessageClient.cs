/*
 * Carries messages to the server over HTTP POST as text: the integer message code, a newline, then
 * the body. SendMessageAsync posts through a shared HttpClient and blocks until the reply arrives.
 * It then splits the reply back into a code and a body and hands both to the owning client's
 * ProcessMessage. SendMessage does the same through chained HttpWebRequest callbacks, from
 * StartDoPost to GetRequestStreamCallback to PostCompleted, so its reply is processed later on a
 * callback thread.
 */
using SelreNix.Core.Client;
using SelreNix.Core.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace SelreNix.Core.Client
{
    public class MessageClient
    {
        /// <summary>
        /// Separates the code from the body in both directions; both send paths put it only after
        /// the code.
        /// </summary>
        private const char msgSeperator = '\n';

        private readonly GameClientBase _gameClient;
        private readonly string _serverUrl;
        // This is highly recommened according to microsoft docs
        // Reference: https://www.codeproject.com/Articles/1257750/All-About-HTTPClient
        // Reference: https://stackoverflow.com/questions/13668008/httpwebrequest-not-working
        private static readonly HttpClient client = new HttpClient();

        public MessageClient(GameClientBase clientBase, string serverUrl)
        {
            _gameClient = clientBase;
            _serverUrl = serverUrl;

        }

        public void SendMessage(MessageCode msg, string body = null)
        {
            // A null body adds nothing after the newline, so the message is then just the code and
            // the separator.
            string msgStr = ((int)msg).ToString() + msgSeperator + body;
            StartDoPost(_serverUrl, msgStr, PostCompleted);
        }

        public void SendMessageAsync(MessageCode msg, string body = null)
        {
            string msgStr = ((int)msg).ToString() + msgSeperator + body;
            HttpContent content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(msgStr));
            // GetBattleState requests are not logged, since Start sends them every polling round.
            if (msg != MessageCode.GetBattleState)
                Log.LogInfo($"SendMessageAsync - ContentLength {content.Headers.ContentLength.ToString()} Headers {content.Headers.ToString()}");
            // Blocks on .Result, so ProcessMessage and the hook it calls run before this method
            // returns. A non-success status throws from EnsureSuccessStatusCode, and nothing is
            // processed.
            using (var response = client.PostAsync(_serverUrl, content).Result)
            {

            response.EnsureSuccessStatusCode();
            var responseBody = response.Content.ReadAsStringAsync().Result;
            // Only the text between the first and second newline is passed on, so a body
            // containing a newline is cut there. A reply with no newline makes strings[1] throw.
            var strings = responseBody.Split(msgSeperator);
            var msgCode = (MessageCode)int.Parse(strings[0]);
            var message = strings[1];

            if (msg != MessageCode.GetBattleState)
                Log.LogInfo($"Response = {msgCode}");

            _gameClient.ProcessMessage(msgCode, message);
            }
        }

        #region private methods



        /// <summary>
        /// Reads the first line as the message code and the rest of the stream as the body, so this
        /// path keeps newlines inside the body. An error status or a failed connection is logged
        /// here, since no caller waits on this callback to see the exception.
        /// </summary>
        private void PostCompleted(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var msgCode = (MessageCode)int.Parse(streamReader.ReadLine());
                    var body = streamReader.ReadToEnd();
                    _gameClient.ProcessMessage(msgCode, body);
                }
            }
            catch (WebException ex)
            {
                Log.LogInfo("SendMessage to " + webRequest.RequestUri + " failed: " + ex.Message, LogLevel.Error);
            }
        }

        private void StartDoPost(string url, string data, AsyncCallback completionCallback)
        {
            var request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json";

            var context = new RequestContext { Data = data, WebRequest = request, CompletionCallback = completionCallback };
            // The context carries the body and the final callback through the two asynchronous
            // steps.
            request.BeginGetRequestStream(GetRequestStreamCallback, context);
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            var context = (RequestContext)asynchronousResult.AsyncState;
            var webRequest = context.WebRequest;
            var postStream = webRequest.EndGetRequestStream(asynchronousResult);
            string postBody = (string)context.Data;
            byte[] byteArray = UTF8Encoding.UTF8.GetBytes(postBody);
            postStream.Write(byteArray, 0, byteArray.Length);
            postStream.Flush();
            postStream.Dispose();

            // The request itself is the state handed to PostCompleted, which casts it back to
            // reach the response.
            webRequest.BeginGetResponse(context.CompletionCallback, webRequest);
        }

        /// <summary>
        /// This is a small local class only used to track state for a request through the async calls for it.
        /// </summary>
        class RequestContext
        {
            public HttpWebRequest WebRequest;
            public AsyncCallback CompletionCallback;
            public Object Data;
        }

        #endregion
    }
}
