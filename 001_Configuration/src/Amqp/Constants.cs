/*
 * Holds AMQP 0-9-1 wire numbers for a client that frames and publishes messages: frame type
 * octets, class and method ids, basic content-property flag bits and reply codes with Description
 * text. All values are compile-time constants, so other assemblies inline them when they compile.
 * The frame type goes in a frame's first octet and frame_end closes each frame. A method id only
 * means something together with a class id, which is why several method ids share a value.
 */
namespace Configuration.Amqp
{
    using System.ComponentModel;

    public static class Constants
    {
        /// <summary>
        /// Frame type octet that begins every frame: 1 for method, 2 for content header, 3 for
        /// content body and 8 for heartbeat.
        /// </summary>
        public const int frame_method = 1;

        public const int frame_header = 2;

        public const int frame_body = 3;

        public const int frame_heartbeat = 8;


        /// <summary>
        /// Class ids are sent before the method id in a method frame's payload; basic (60) carries
        /// publish and ack, and confirm (85) turns on publisher confirms.
        /// </summary>
        public const int class_connection = 10;

        public const int class_channel = 20;

        public const int class_basic = 60;

        public const int class_confirm = 85;


        /// <summary>
        /// Smallest frame_max a peer must accept, so frames of up to 4096 octets can be sent before
        /// connection_tune settles a larger limit.
        /// </summary>
        public const int frame_min_size = 4096;

        /// <summary>
        /// Octet that must follow each frame's payload; a frame whose last byte differs is
        /// malformed, which is the case err_frame_error describes.
        /// </summary>
        public const int frame_end = 206;


        #region Method constants

        /// <summary>
        /// Method ids are numbered per class in request/reply pairs, where each _ok reply is the
        /// request id plus one, e.g. connection_tune 30 and connection_tune_ok 31.
        /// </summary>
        public const int connection_start = 10;

        public const int connection_start_ok = 11;

        public const int connection_secure = 20;

        public const int connection_secure_ok = 21;

        public const int connection_tune = 30;

        public const int connection_tune_ok = 31;

        public const int connection_open = 40;

        public const int connection_open_ok = 41;

        public const int connection_close = 50;

        public const int connection_close_ok = 51;

        /// <summary>
        /// channel_open has the same value as connection_start (10); only the class id tells them
        /// apart.
        /// </summary>
        public const int channel_open = 10;

        public const int channel_open_ok = 11;

        public const int channel_close = 40;

        public const int channel_close_ok = 41;

        /// <summary>
        /// basic_publish has no _ok reply; once confirm_select is on, the broker acknowledges
        /// publishes with basic_ack (80).
        /// </summary>
        public const int basic_publish = 40;

        public const int basic_ack = 80;

        public const int confirm_select = 10;

        public const int confirm_select_ok = 11;

        #endregion

        #region Class constants

        /// <summary>
        /// Property flag bits, each a distinct power of two, so several combine with bitwise OR and
        /// are tested with AND; e.g. content type plus delivery mode gives 1 | 8 = 9, and 9 &amp; 8
        /// != 0 shows that delivery mode is set.
        /// </summary>
        public const int basic_property_content_type_flag = 1;
        public const int basic_property_content_encoding = 2;
        public const int basic_property_headers = 4;
        public const int basic_property_delivery_mode = 8;
        public const int basic_property_priority = 16;
        public const int basic_property_correlation_id = 32;
        public const int basic_property_reply_to = 64;
        public const int basic_property_expiration = 128;
        public const int basic_property_message_id = 256;
        public const int basic_property_timestamp = 512;
        public const int basic_property_type = 1024;
        public const int basic_property_user_id = 2048;
        public const int basic_property_app_id = 4096;
        public const int basic_property_reserved = 8192;

        #endregion


        #region ReplyCode constants

        /// <summary>
        /// Reply codes arrive in connection and channel close methods; the Description text can be
        /// read by reflection to show a readable message for a code.
        /// </summary>
        [Description("Indicates that the method completed successfully. This reply code is reserved for future use -the current protocol design does not use positive confirmation and reply codes are sent only in case of an error.")]
        public const int err_reply_success = 200;

        [Description("The client attempted to transfer content larger than the server could accept at the present time. The client may retry at a later time.")]
        public const int err_content_too_large = 311;

        [Description("When the exchange cannot deliver to a consumer when the immediate flag is set.As a result of pending data on the queue or the absence of any consumers of the queue.")]
        public const int err_no_consumers = 313;

        [Description("An operator intervened to close the connection for some reason. The client may retry at some later date.")]
        public const int err_connection_forced = 320;

        [Description("The client tried to work with an unknown virtual host.")]
        public const int err_invalid_path = 402;

        [Description("The client attempted to work with a server entity to which it has no access due to security settings.")]
        public const int err_access_refused = 403;

        [Description("The client attempted to work with a server entity that does not exist.")]
        public const int err_not_found = 404;

        [Description("The client attempted to work with a server entity to which it has no access because another client is working with it.")]
        public const int err_resource_locked = 405;

        [Description("The client requested a method that was not allowed because some precondition failed.")]
        public const int err_precondition_failed = 406;

        [Description("The sender sent a malformed frame that the recipient could not decode. This strongly implies a programming error in the sending peer.")]
        public const int err_frame_error = 501;

        [Description("The sender sent a frame that contained illegal values for one or more fields.This strongly implies a programming error in the sending peer.")]
        public const int err_syntax_error = 502;

        [Description("The client sent an invalid sequence of frames, attempting to perform an operation that was considered invalid by the server.This usually implies a programming error in the client.")]
        public const int err_command_invalid = 503;

        [Description("The client attempted to work with a channel that had not been correctly opened.This most likely indicates a fault in the client layer.")]
        public const int err_channel_error = 504;

        [Description("The peer sent a frame that was not expected, usually in the context of a content header and body.This strongly indicates a fault in the peer's content processing.")]
        public const int err_unexpected_frame = 505;

        [Description("The server could not complete the method because it lacked sufficient resources.This may be due to the client creating too many of some type of entity.")]
        public const int err_resource_error = 506;

        [Description("The client tried to work with some entity in a manner that is prohibited by the server, due to security settings or by some other criteria.")]
        public const int err_not_allowed = 530;

        [Description("The client tried to use functionality that is not implemented in the server.")]
        public const int err_not_implemented = 540;

        [Description("The server could not complete the method because of an internal error. The server may require intervention by an operator in order to resume normal operations.")]
        public const int err_internal_error = 541;
        
        #endregion
    }

    /// <summary>
    /// Callback signature taking one string; it is declared in the namespace beside Constants, not
    /// inside it.
    /// </summary>
    public delegate void MessageReceivedDelegate(string value);
}
