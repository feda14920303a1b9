using Newtonsoft.Json;

namespace ImportExportLib.Bakalari.EntityTypes
{
    /*
    contract InputPassage
    {
    [string] RecordID   - identifikátor záznamu (bude přiřazen jako číslo průchodu Bakaláři). Viz implementace.

    [string] UserID  - BAKALÁŘI user ID
    [string] UserType - typ uživatele R – rodič, P – pracovník, Z – žák
    [string] DateAndTime – datum a čas průchodu dle formátu ISO 8601 v místním čase serveru Bakaláři. Například 20151112155530 pro 15:55:30, 12. listopadu 2015
    [string] Direction – směr (1 = příchod, 0 = odchod)
    [string] GateWay – ID brány, nutno vyplnit
    [string] Presence.Change - změna přítomnosti*
    }
    */
    public class Presence
    {
        [JsonIgnore]
        private readonly IAuthentication _authentication;

        public Presence(IAuthentication authentication)
        {
            _authentication = authentication;
        }

        public string RecordID => _authentication.AuthenticationID.ToString();

        public string UserID => _authentication.PersonID;
        public string UserType => _authentication.PersonType;
        /// <summary>
        /// Local time in the compact form the contract shows, e.g. 20151112155530.
        /// </summary>
        public string DateAndTime => _authentication.Time.ToString("yyyyMMddHHmmss");
        /// <summary>
        /// 1 means entry, 0 means exit.
        /// </summary>
        public string Direction => (_authentication.IsEntry ? 1 : 0).ToString();

        public string GateWay => _authentication.GatewayID;

        /// <summary>
        /// Every passage is sent as a presence change.
        /// </summary>
        public string PresenceChange => "1";
    }
}
