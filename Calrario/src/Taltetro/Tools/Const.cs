/*
 * Holds shared constants: test and production server URL prefixes, a store identifier, and AdMap,
 * which maps the "daily" and "lobbyadbonus" placement keys to ad unit IDs.
 */
using System.Collections.Generic;
using Velleza;
using Velleza.Plugin.Ad;

namespace Taltetro.Tools
{
    public class Const
    {
        public const string UrlTest = "//test.okey-server.example/quarelin";
        public const string UrlProd = "//prod.okey-server.example/quarelin";

        public const string StoreId = "com.example.okeygame";
        
        public static readonly Dictionary<string, string> AdMap = new Dictionary<string, string> {
            {"daily",         "<ADMOB_DAILY_AD_UNIT_ID>"},
            {"lobbyadbonus",  "<ADMOB_LOBBY_BONUS_AD_UNIT_ID>"}
        };
    }
}
