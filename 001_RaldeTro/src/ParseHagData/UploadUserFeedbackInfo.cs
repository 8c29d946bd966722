/*
 * Checks a feedback upload reply, writes its retCode out, and reports success when the reply
 * carries either accepted status pair.
 */
using RaldeTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace RaldeTro.ParseHagData
{
    class UploadUserFeedbackInfo
    {
        public static bool GetResult(string testString, ref string retCode)
        {
            try
            {
                JObject jObject = JObject.Parse(testString);
                var resultIntent = jObject.SelectToken("resultIntent");
                retCode = resultIntent["retCode"]?.ToString();
                // The accepted pairs are desc "success" with retCode 21201, or desc "Success" with
                // retCode 0; the case of desc matters.
                if(!(resultIntent["desc"]?.ToString() == "success" && retCode.Equals("21201"))
                && !(resultIntent["desc"]?.ToString() == "Success" && retCode.Equals("0")))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Debug("invalid data :" + e.Message.ToString());
                return false;
            }
            return true;
        }
    }
}
