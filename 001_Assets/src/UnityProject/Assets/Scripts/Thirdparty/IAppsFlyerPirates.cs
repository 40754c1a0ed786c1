/*
 * Contract with an init call and a getter and setter for a partner string.
 */
namespace Thirdparty
{
	public interface IAppsFlyerPirates
	{
		void init();
		string getPartner();
		void setPartner(string partner);
	}
}
