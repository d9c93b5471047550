/*
 * Defines the client, host and token fields that every request shares, with ToString serializing
 * them through CheckJson. Also defines a statistics record that copies those fields from any
 * request and notes which commands that request used.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace CheckLib
{
    public class RequestBase
    {
        public string? AccessToken { get; set; }
        public string? LocalAccessToken { get; set; }
        public string? ClientId { get; set; }
        public string? ClientVer { get; set; }
        public string? HostId { get; set; }
        public string? HostVer { get; set; }
        /// <summary>
        /// 请求者IP
        ///</summary>
        public string? IP { get; set; }
        /// <summary>
        /// Marked so that System.Text.Json skips this property when serializing.
        /// </summary>
        [JsonIgnore]
        public string ApiVersion { get; set; } = "6.0";

        public override string ToString()
        {
            var json = CheckJson.Serialize(this);
            return json;
        }
    }


    public class RequestStat : RequestBase
    {
        public int? CheckTextLength { get; set; }
        public int? GenerateTextLength { get; set; }
        public int? UserId { get; set; }
        public CommandName[]? CommandNames { get; set; }
        /// <summary>
        /// 总字数
        /// </summary>
        public int AllTextLenght => CheckTextLength ?? GenerateTextLength ?? 0;

        public RequestStat() { }

        public RequestStat(RequestBase requestBase)
        {
            // Reflection copies every public property of RequestBase, ApiVersion included, so new
            // base fields are copied with no edit here. A get-only property would make SetValue
            // throw.
            var ps = typeof(RequestBase).GetProperties();
            foreach (var p in ps)
            {
                p.SetValue(this, p.GetValue(requestBase));
            }
            // These are exact type checks, so a subclass of CheckRequest or GenerateRequest leaves
            // CommandNames null.
            if (requestBase.GetType() == typeof(CheckRequest))
            {
                CommandNames = ((CheckRequest)requestBase).CheckCommandNames;
            }
            if (requestBase.GetType() == typeof(GenerateRequest))
            {
                CommandNames = [((GenerateRequest)requestBase).GenerateCommandName];
            }
        }
    }
}
