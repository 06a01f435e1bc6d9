/*
 * Holds one message record as plain settable properties, with the ids and times as 64-bit
 * integers; it carries no logic or checks.
 */
namespace PritaVio.Config.Model
{
    public class MessageDO
    {
        public long msg_id { get; set; }
        public string title { get; set; }
        public string link { get; set; }
        public string image { get; set; }
        public string content { get; set; }
        public int member_id { get; set; }
        public long publish_time { get; set; }
        public long create_time { get; set; }
    }
}
