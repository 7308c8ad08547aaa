/*
 * Gives the game a single shared connector for its backend. The connector reads an application key
 * and a platform key from config and stamps them, plus the current user's session token when there
 * is one, onto a request as headers. It then sends the request through Unity's WWW inside a
 * coroutine and passes the finished download back to the request.
 */
using UnityEngine;
using IEnum = System.Collections.IEnumerator;

namespace BelveTec
{
    public class RPCloud
    {
        public RPCloud()
        {
        }
    }

    public class RPConnector
    {
        protected static RPConnector instance;

        protected string applicationID;
        protected string platformKey;

        public RPConnector()
        {
            // When the config lookup returns null, both keys stay null and are still sent as
            // header values.
            var configData = PlatformConstants.GetConfig<ParseConfig>();
            if (configData != null)
            {
                applicationID = configData.ApplicationKey;
                platformKey = configData.DotNetKey;
            }
        }

        public static RPConnector Instance
        {
            get
            {
                // The connector is created on first access and reused afterwards, so config is
                // read only once.
                if (instance == null)
                {
                    instance = new RPConnector();
                }

                return instance;
            }
        }

        /// <summary>
        /// Nothing is sent until a caller iterates this enumerator, normally through
        /// StartCoroutine.
        /// </summary>
        public IEnum SendRequest(RPRequest request)
        {
            request.SetHeader("X-Parse-Application-Id", applicationID);
            string platformHeader = "X-Parse-Windows-Key";
            request.SetHeader(platformHeader, platformKey);

            // Anonymous requests carry just the two key headers.
            if (RPUser.CurrentUser != null && !string.IsNullOrEmpty(RPUser.CurrentUser.SessionToken))
            {
                request.SetHeader("X-Parse-Session-Token", RPUser.CurrentUser.SessionToken);
            }

			WWW wwwInst = new WWW (request.URL, request.PostData, request.Headers);

            // The coroutine resumes only after the download finishes, so SetResults always sees a
            // completed response.
            yield return wwwInst;

            request.SetResults(wwwInst);
        }
    }
}
