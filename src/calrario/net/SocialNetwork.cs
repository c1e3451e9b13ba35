using System.Collections.Generic;
using velleza;
using velleza.net;

using calrario.model;

namespace calrario.net
{
    public class SocialNetwork
    {
        public static SocialNetwork I = new SocialNetwork();

        public const int CMD_CHANNEL_PROPERTY = 232;
        public const int CMD_FRIENDLIST       = 233;
        public const int CMD_UPDATEFRIENDSHIP = 234;
        public const int CMD_LASTPLAYEDLIST   = 235;
        public const int CMD_UPDATELASTPLAYEDLIST   = 236;
        public const int CMD_TARGET_PROPERTY = 237;
        public const int CMD_MSG = 237;

        public const int OP_DENY_FRIENDREQUEST = -1;
        public const int OP_REMOVE_FRIEND      = -2;
        public const int OP_UNBLOCK_PLAYER = -3;
        public const int OP_ADD_FRIEND         =  1;
        public const int OP_ACCEPT_FRIENDREQUEST = 2;
        public const int OP_BLOCK_PLAYER = 3;


        public const int OP_NEWMESSAGE = 11;

        private bool sentFriendListRequest = false;
        private bool lastPlayedListRequest = false;
        /// <summary>
        /// Static, so the cached properties survive reconnects and are replayed by onConnect.
        /// </summary>
        private static Dynamic sentProps = new Dynamic();

        public void onConnect()
        {
            if (!sentFriendListRequest)
            {
                sentFriendListRequest = true;
                lastPlayedListRequest = true;
                sendFriendListRequest();
                sendLastPlayedListRequest();
                if (sentProps != null)
                {
                    // Copied into a new Dynamic, so the "loc" added below reaches the server
                    // without entering the cache.
                    var props = new Dynamic().AddAll(sentProps);

                    var location = sentProps.ToString("loc");

                    if(location == null && GlobalModel.lobbyId != null)
                    {
                        location = GlobalModel.lobbyId;
                        props["loc"] = location;
                    }

                    sendPropertyUpdate("f/" + GlobalModel.myId, props);
                }
            }
        }

        /// <summary>
        /// Commands not listed are ignored, and CMD_UPDATEFRIENDSHIP is received without any
        /// action. Payloads that are not lists reach the model as null.
        /// </summary>
        public void onPacket(Dynamic message)
        {
            switch (message.ToInt("c"))
            {
                case CMD_CHANNEL_PROPERTY:
                    GlobalModel.socialModel.updateChannelProperty(message.ToString("s"), message.ToDynamic("p"));
                    break;

                case CMD_FRIENDLIST:
                    GlobalModel.socialModel.refreshFriendList(message["f"] as List<object>);
                    break;

                case CMD_LASTPLAYEDLIST:
                    GlobalModel.socialModel.refreshLastPlayedList(message["lp"] as List<object>, false);
                    break;

                case CMD_UPDATELASTPLAYEDLIST:
                    GlobalModel.socialModel.refreshLastPlayedList(message["lp"] as List<object>, true);
                    break;

                case CMD_UPDATEFRIENDSHIP:
                    break;
            }
        }

        /// <summary>
        /// Adds "c" to the caller's args object itself rather than to a copy.
        /// </summary>
        public void sendCommand(int command, Dynamic args = null)
        {
            if (args == null) args = new Dynamic();
            args["c"] = command;
            GameNetwork.I.sendPacket(args);
        }

        public static void sendByInstance(int command, Dynamic args)
        {
            I?.sendCommand(command, args);
        }

        public static void sendFriendListRequest(Dynamic args = null)
        {
            sendByInstance(CMD_FRIENDLIST, args);
        }

        public static void sendLastPlayedListRequest()
        {
            sendByInstance(CMD_LASTPLAYEDLIST, null);
        }

        public static void sendPropertyUpdate(string channelId, Dynamic properties)
        {
            if(properties != null)
            {
                var command = new Dynamic { ["p"] = properties, ["s"] = channelId };
                sendByInstance(CMD_CHANNEL_PROPERTY, command);
            }
        }

        public static void sendTargetPropertyUpdate(string channelId, Dynamic properties)
        {
            if (properties != null)
            {
                var command = new Dynamic { ["p"] = properties, ["s"] = channelId };
                sendByInstance(CMD_TARGET_PROPERTY, command);
            }
        }

        /// <summary>
        /// Example: with sentProps {loc:"a"} and properties {loc:"a", st:1} only {st:1} is cached
        /// and sent; if nothing differs, no packet goes out.
        /// </summary>
        public static void sendPropertyUpdateForFriends(Dynamic properties)
        {
            if(properties == null) return;

            var modifiedProps = getModifiedProperties(properties);

            if (modifiedProps.Count == 0) return;

            sentProps.AddAll(modifiedProps);

            sendPropertyUpdate("f/"+ GlobalModel.myId, modifiedProps);
        }

        /// <summary>
        /// A key counts as modified when it is missing from the cache or its value differs
        /// according to object.Equals, which compares boxed numbers and strings by value.
        /// </summary>
        static Dynamic getModifiedProperties(Dynamic properties)
        {
            var result = new Dynamic();

            foreach (var key in properties.Keys)
            {
                if (!(sentProps.ContainsKey(key) && Equals(sentProps[key], properties[key])))
                    result[key] = properties[key];
            }
            return result;
        }

        public static void sendFriendshipUpdate(long target, int opId)
        {
            var command = new Dynamic { ["op"] = opId, ["target"] = target };
            sendByInstance(CMD_UPDATEFRIENDSHIP, command );
        }

        public void resetListRequests()
        {
            sentFriendListRequest = false;
            lastPlayedListRequest = false;
        }

        public static void Message(long target, int opId)
        {
            var command = new Dynamic { ["op"] = opId, ["target"] = target };
            sendByInstance(CMD_MSG, command);
        }

        /// <summary>
        /// Maps each SocialType code to a friendship op. Cancel, decline and block also remove the
        /// friend from the local model right away, and decline refreshes the last-played list too.
        /// Unlisted codes send nothing.
        /// </summary>
        public static void ConnectingPlayers(int OpCode, int targetId)
        {
            switch (OpCode)
            {
                case SocialType.REQUEST_FRIENDSHIP:
                    sendFriendshipUpdate(targetId, OP_ADD_FRIEND);
                    break;
                case SocialType.CANCEL_FRIENDSHIP:
                    sendFriendshipUpdate(targetId, OP_REMOVE_FRIEND);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    break;
                case SocialType.APPROVE_FRIENDSHIP:
                    sendFriendshipUpdate(targetId, OP_ACCEPT_FRIENDREQUEST);
                    break;
                case SocialType.DECLINE_FRIENDSHIP:
                    sendFriendshipUpdate(targetId, OP_DENY_FRIENDREQUEST);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    GlobalModel.socialModel.updateLastPlayed();
                    break;
                case SocialType.BLOCK_PLAYER:
                    sendFriendshipUpdate(targetId, OP_BLOCK_PLAYER);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    break;
                case SocialType.UNBLOCK_PLAYER:
                    sendFriendshipUpdate(targetId, OP_UNBLOCK_PLAYER);
                    break;

            }
        }
    }
}
