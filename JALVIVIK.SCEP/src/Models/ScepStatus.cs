/*
 * Lists the seven outcomes a certificate request can report: OK or one failure kind.
 */
namespace JALVIVIK.SCEP.Models
{
    public enum ScepStatus
    {
        OK,
        GET_CA_FAILED,
        CSR_FAILED,
        ENROLL_FAILED,
        INIT_FAILED,
        IMPORT_FAILED,
        CERTIFICAT_INVALID
    }
}
