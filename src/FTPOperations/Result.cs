/*
 * Pairs a success flag, data and error text, serialized to JSON once in the constructor. Later
 * property changes don't reach JsonResult, and JsonResult itself is left out of the JSON.
 */
using Newtonsoft.Json;

namespace FTPOperations
{
    public class Result<T>
    {
        public Result(bool success, T data, string errorMessage)
        {
            Success = success;
            Data = data;
            ErrorMessage = errorMessage;
            JsonResult = JsonConvert.SerializeObject(this);
        }

        public bool Success { get; set; }
        public T Data { get; set; }
        public string ErrorMessage { get; set; }
        [JsonIgnore]
        public string JsonResult { get; set; }
    }
}
