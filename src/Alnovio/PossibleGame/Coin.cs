/*
 * When a coin is picked up, adds its value to the game's points and to the stored count of
 * unsubmitted coupons, using doubleCoupons instead of PointsToAdd while PowerUp.Item1_Activated is
 * 1.
 */
using UnityEngine;

namespace Alnovio.PossibleGame {
public class Coin : PickableObject
{
	public int PointsToAdd = 1;
    public int doubleCoupons = 2;

	protected override void ObjectPicked ()
	{
            if (PowerUp.Item1_Activated == 1)
            {
                SetCouponsCount(doubleCoupons);
                GameManager.Instance.AddPoints(doubleCoupons);
            }
            else
            {
                SetCouponsCount(PointsToAdd);
                GameManager.Instance.AddPoints(PointsToAdd);
            }
    }

    void SetCouponsCount(int count)
    {
        // The stored count is text, so it is parsed, increased and written back as a string;
        // int.Parse throws if the stored text is not a number.
        int coups = int.Parse(UserPrefs.UnsubmittedCoupons);

        coups += count;

        UserPrefs.UnsubmittedCoupons = coups.ToString();
    }



}

}
