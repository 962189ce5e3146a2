namespace JALVIVIK.Connectivity.WWH
{
    /// <summary>
    /// Wire shape for a VM extension request; lowercase public fields keep their exact names in
    /// JSON, so renaming one changes the payload.
    /// </summary>
    public class VmExtensionRequestDto
    {
        public string vmName;
        public string vmExpiration;

        public string type;
        public int vmId;
        public string routerName;
        public string maxAddDuration;
    }
}
