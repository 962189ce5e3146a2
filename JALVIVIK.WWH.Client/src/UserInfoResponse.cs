/*
 * Holds the user details that WWHClient.GetUserInfo copies from a getUserInfo reply. Fields the
 * reply lacks keep these defaults.
 */
namespace JALVIVIK.WWH.Client;

public class UserInfoResponse
{
	public int VmCnt = 0;
	public string FirstName = "";
	public string LastName = "";
	public string DisplayName = "";
	public string Login = "";
	public string PortalAlias = "";
	public string Customer = "";
}
