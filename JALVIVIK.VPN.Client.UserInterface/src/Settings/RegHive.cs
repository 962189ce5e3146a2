/*
 * Exposes raw handle values for the local-machine and current-user registry roots.
 */
using System;

namespace JALVIVIK.VPN.Client.UserInterface.Settings
{
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }
}
