/*
 * Frame-rate choices: FPS_Unlimited is 0, and FPS_1 through FPS_4 are 1 to 4.
 */
namespace StockChart
{
	enum FPS { FPS_Unlimited, FPS_1, FPS_2, FPS_3, FPS_4 };

}
