namespace AceMgdUtils
{
	public class General
	{
	}
}
