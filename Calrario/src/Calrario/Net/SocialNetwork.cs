/*
 * Carries the social features over the game connection. Each outgoing request is a Dynamic packet
 * whose c key holds a command number, sent through GameNetwork.I by way of the shared instance I.
 * Incoming packets are routed by the same key into GlobalModel.socialModel. The player's own
 * properties go to the channel f/ followed by myId, and a static cache of what was sent lets later
 * updates carry only changed keys and lets onConnect resend the whole set once per connection.
 * Friendship changes are sent to the server and also applied to the local model at once, without
 * waiting for a reply.
 */
using System.Collections.Generic;
using Velleza;
using Calrario.Model;

namespace Calrario.Net
{
    public class SocialNetwork
    {
        public const int CMD_CHANNEL_PROPERTY = 232;
        public const int CMD_FRIENDLIST = 233;
        public const int CMD_UPDATEFRIENDSHIP = 234;
        public const int CMD_BLOCKED_FRIENDLIST = 238;

        /// <summary>
        /// CMD_TARGET_PROPERTY and CMD_MSG share the value 237. sendTargetPropertyUpdate puts p and
        /// s in the packet, while Message puts op and target.
        /// </summary>
        public const int CMD_TARGET_PROPERTY = 237;
        public const int CMD_MSG = 237; // opcode, target

        public const int OP_DENY_FRIENDREQUEST = -1;
        public const int OP_REMOVE_FRIEND = -2;
        public const int OP_UNBLOCK_PLAYER = -3;
        public const int OP_ADD_FRIEND = 1;
        public const int OP_ACCEPT_FRIENDREQUEST = 2;
        public const int OP_BLOCK_PLAYER = 3;
        public const int OP_NEWMESSAGE = 11;

        /// <summary>
        /// Every property sent to the friends channel, merged across calls. getModifiedProperties
        /// compares new values against it.
        /// </summary>
        private static Dynamic sentProps = new Dynamic();

        /// <summary>
        /// Set by the first onConnect, so later calls do nothing until resetListRequests clears it.
        /// </summary>
        bool sentFriendListRequest = false;

        static public SocialNetwork  I = new SocialNetwork();

        public void onConnect() {
            if (!sentFriendListRequest) {
                sentFriendListRequest = true;
                SocialNetwork.sendFriendListRequest();
                if (sentProps != null) {
                    // A copy is sent so that a loc filled in below is not written into the cache.
                    // For example, with an empty cache and lobbyId L1, the packet carries only loc
                    // set to L1.
                    Dynamic props = new Dynamic().AddAll(sentProps);
                    string loc = sentProps.ToString("loc");
                    if (loc == null && GlobalModel.lobbyId != null) {
                        loc = GlobalModel.lobbyId;
                        props["loc"] = loc;
                    }
                    SocialNetwork.sendPropertyUpdate("f/" + GlobalModel.myId.ToString(), props);
                }
            }
        }

        public void onPacket(Dynamic message) {
            // Commands other than these three are ignored. A friend list field that is not a
            // List<object> reaches the model as null.
            int command = message.ToInt("c");
            switch (command) {
                case CMD_CHANNEL_PROPERTY:
                    GlobalModel.socialModel.updateChannelProperty(message.ToString("s"), message.ToDynamic("p"));
                    break;
                case CMD_FRIENDLIST:
                    GlobalModel.socialModel.refreshFriendList(message["f"] as List<object>);
                    break;
                case CMD_BLOCKED_FRIENDLIST:
                    GlobalModel.socialModel.RefreshBlockedFriendList(message["bf"] as List<object>);
                    break;
            }
        }

        public void sendCommand(int command, Dynamic args = null) {
            if (args == null) {
                args = new Dynamic();
            }
            // Writes c into the caller's Dynamic, so a reused args object keeps the key.
            args["c"] = command;
            GameNetwork.I.sendPacket(args);
        }

        public static void sendByInstance(int command, Dynamic args) {
            if (I != null) {
                I.sendCommand(command, args);
            }
        }

        public static void sendFriendListRequest(Dynamic args = null) {
            SocialNetwork.sendByInstance(CMD_FRIENDLIST, args);
        }

        public static void sendPropertyUpdate(string channelId, Dynamic properties) {
            if (properties != null) {
                Dynamic args = new Dynamic();
                args["p"] = properties;
                args["s"] = channelId;
                SocialNetwork.sendByInstance(CMD_CHANNEL_PROPERTY, args);
            }
        }

        public static void sendTargetPropertyUpdate(string channelId, Dynamic properties) {
            if (properties != null) {
                Dynamic args = new Dynamic();
                args["p"] = properties;
                args["s"] = channelId;
                SocialNetwork.sendByInstance(CMD_TARGET_PROPERTY, args);
            }
        }        

        public static void sendPropertyUpdateForFriends(Dynamic properties) {
            if (properties == null) {
                return;
            }
            // For example, with a cache holding only loc, a call with loc and st always reports
            // st, and reports loc only if its value differs from the cached one.
            Dynamic modified = getModifiedProperties(properties);
            if (modified.Count == 0) {
                return;
            }
            // The cache is updated before sending, so the next call is compared against these
            // values.
            sentProps.AddAll(modified);
            SocialNetwork.sendPropertyUpdate("f/" + GlobalModel.myId.ToString(), modified);
        }

        static Dynamic getModifiedProperties(Dynamic properties) {
            Dynamic result = new Dynamic();

            foreach (string key in properties.Keys) {
                if (!sentProps.ContainsKey(key) || sentProps[key] != properties[key]) {
                    result[key] = properties[key];
                }
            }
            return result;
        }

        public static void sendFriendshipUpdate(long target, int opId) {
            Dynamic args = new Dynamic();
            args["op"] = opId;
            args["target"] = target;
            SocialNetwork.sendByInstance(CMD_UPDATEFRIENDSHIP, args);
        }

        public void resetListRequests() {
            sentFriendListRequest = false;
        }

        public static void Message(long target, int opId) {
            Dynamic args = new Dynamic();
            args["op"] = opId;
            args["target"] = target;
            SocialNetwork.sendByInstance(CMD_MSG, args);
        }

        /// <summary>
        /// Casts OpCode to RELATION_OPCODES, and values without a case do nothing. Each case sends
        /// the op to the server and then updates socialModel locally, except ACCEPTREQUEST, which
        /// only sends.
        /// </summary>
        public static void ConnectingPlayers(int OpCode, int targetId, ProfileModel profile = null) {
            switch ((RELATION_OPCODES)OpCode) {
                // Adding a friend also removes the target from the local blocked list.
                case RELATION_OPCODES.ADDFRIEND:
                    sendFriendshipUpdate(targetId, OP_ADD_FRIEND);
                    GlobalModel.socialModel.RemoveFromBlockedList(targetId);
                    break;
                case RELATION_OPCODES.REMOVEFRIEND:
                    sendFriendshipUpdate(targetId, OP_REMOVE_FRIEND);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    break;
                case RELATION_OPCODES.ACCEPTREQUEST:
                    sendFriendshipUpdate(targetId, OP_ACCEPT_FRIENDREQUEST);
                    break;
                case RELATION_OPCODES.DENYREQUEST:
                    sendFriendshipUpdate(targetId, OP_DENY_FRIENDREQUEST);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    GlobalModel.socialModel.updateLastPlayed();
                    break;
                case RELATION_OPCODES.BLOCKFRIEND:
                    sendFriendshipUpdate(targetId, OP_BLOCK_PLAYER);
                    GlobalModel.socialModel.removeFriendById(targetId);
                    GlobalModel.socialModel.AddToBlockedFriendList(profile);
                    break;
                case RELATION_OPCODES.UNBLOCKFRIEND:
                    sendFriendshipUpdate(targetId, OP_UNBLOCK_PLAYER);
                    GlobalModel.socialModel.UnBlockById(targetId);
                    break;
                default:
                    break;
            }
        }
    }
}
