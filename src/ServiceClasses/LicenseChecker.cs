/*
 * Serializes the ProductInfo to JSON and posts it to an address decrypted at call time. Only a 200
 * status counts as valid; any other status or any exception yields false.
 */
using ExamCreator.DataClass;
using Newtonsoft.Json;
using System;

namespace ExamCreator.ServiceClasses
{
    public class LicenseChecker
    {
        public static bool IsLicenseValid(ProductInfo config)
        {
            string json = JsonConvert.SerializeObject(config);
            try
            {
                HttpPoster.HttpResult httpResponse = HttpPoster.PostRequest(TextUtilities.DecryptText("hxG5Pak6M/ap11Jrq+7jBFKy2dxYoW2/sRbjzHK7TAC3p2p18O4Fb9pQa6bebxxw9ZZB7LO8Xz7quJ4WgUSdvQ=="), json);
                if (Convert.ToInt32(httpResponse.StatusCode) == 200) return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

    }
}
