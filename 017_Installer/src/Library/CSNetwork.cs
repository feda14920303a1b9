namespace Library
{
    /// <summary>
    /// Inbound allow rules of the Windows Firewall (netsh advfirewall); an empty program or ports
    /// means any.
    /// </summary>
    public static class CSWinFirewall
    {
        public static void AddTCPInRule(string name, string description, string program, string ports) => AddInRule("TCP", name, description, program, ports);

        public static void AddUDPInRule(string name, string description, string program, string ports) => AddInRule("UDP", name, description, program, ports);

        static void AddInRule(string protocol, string name, string description, string program, string ports)
        {
            Tool.Run("netsh.exe", $"advfirewall firewall add rule name={Tool.Quote(name)} dir=in action=allow protocol={protocol}"
                + (string.IsNullOrEmpty(ports) ? "" : " localport=" + ports)
                + (string.IsNullOrEmpty(program) ? "" : " program=" + Tool.Quote(program))
                + (string.IsNullOrEmpty(description) ? "" : " description=" + Tool.Quote(description)));
        }
    }

    public static class CSNETSH
    {
        /// <summary>
        /// Reserves the http.sys URL for the account, replacing an earlier reservation.
        /// </summary>
        public static void SetHttpUrlAcl(string url, string account)
        {
            Tool.Run("netsh.exe", "http delete urlacl url=" + url, out _);
            Tool.Run("netsh.exe", $"http add urlacl url={url} user={Tool.Quote(account)}");
        }
    }
}
