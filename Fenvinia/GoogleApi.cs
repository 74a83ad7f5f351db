/*
 * Sends one keyword to a search web API and deserializes the JSON reply into results. The request
 * blocks until the reply arrives. A reply that fails to parse, or that has no responseData, gives
 * null instead of an exception.
 */
using Fenvinia.Objects;
using Fenvinia.Properties;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace Fenvinia
{
  public class GoogleApi
  {
    string query = string.Empty;
    public GoogleApi(string keyword)
    {
      query = keyword;
    }

    public Result[] GetResultCollection()
    {
      string response = string.Empty;

      using (var client = new HttpClient())
      {
        // GoogleApiUrl is a format string that takes the escaped keyword as its only argument.
        response = client.GetStringAsync(string.Format(Settings.Default.GoogleApiUrl, Uri.EscapeDataString(this.query))).Result;
      }
      try 
      {
        GoogleObject obj = JsonConvert.DeserializeObject<GoogleObject>(response);
        return obj.responseData.results;
      }
      catch (Exception)
      {
        return null;
      }
    }
   
  }

 
}
