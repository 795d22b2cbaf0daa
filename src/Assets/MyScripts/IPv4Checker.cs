/*
 * Tells whether a dotted address string falls in the 10.x, 172.16–31.x or 192.168.x ranges, judged
 * from its first two parts; unparsable input returns false.
 */
using System;


public static class IPv4Checker
{
    public static bool IsLocalAddress(string ipstr)
    {
        if (string.IsNullOrEmpty(ipstr))
        {
            return false;
        }
        var ip_v4 = ipstr.Split('.');
        // At least four parts are required, but only the first two are read, e.g. "172.20.abc.1"
        // returns true.
        if (ip_v4.Length < 4)
        {
            return false;
        }
        if (ip_v4[0] == "10")
        {
            return true;
        }
        int ip2 = 0, ip3 = 0;
        if (false == int.TryParse(ip_v4[0], out ip2))
        {
            return false;
        }
        if (false == int.TryParse(ip_v4[1], out ip3))
        {
            return false;
        }

        if (ip2 == 172 && (16 <= ip3 && ip3 <= 31))
        {
            return true;
        }
        if (ip2 == 192 && ip3 == 168)
        {
            return true;
        }
        return false;
    }
}
