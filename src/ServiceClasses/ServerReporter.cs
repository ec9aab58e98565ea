/*
 * Serializes the error report to JSON and posts it through ApiClient to a decrypted address,
 * swallowing every exception so reporting never fails the caller.
 */
using ExamCreator.DataClass;
using Newtonsoft.Json;
using System.Security.Policy;

namespace ExamCreator.ServiceClasses
{
    public class ServerReporter
    {
        public static void ReportExam(ErrorReport errorReport)
        {
            try
            {
                ApiClient f = new ApiClient("");
                f.PostBody(TextUtilities.DecryptText("hxG5Pak6M/ap11Jrq+7jBFKy2dxYoW2/sRbjzHK7TADMxG0PXnT3fiGmJQbZu3UR0rBmkdoDXkl275KFARXX0Q=="), JsonConvert.SerializeObject(errorReport));
            }
            catch { }
        }
    }
}
