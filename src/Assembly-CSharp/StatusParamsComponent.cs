/// <summary>
/// Shows coin, stone and ticket counts as rows of digit parts on two SsSprites. OnStart hooks each
/// sprite's AnimationFinished so that, when its animation ends, it is released through LssProc and
/// frozen at its end frame. Each setter clamps the count, splits it into fixed-width digits, sets
/// one digit part per place, and freezes the sprite. Tickets have no sprite of their own: they use
/// "num_t_" parts on the Stone sprite.
/// </summary>
public class StatusParamsComponent : LocalMono
{
	protected override void OnStart()
	{
		base.OnStart();
		// Either sprite may be left unassigned, so the handlers are hooked only when present.
		if (this.Stone != null)
		{
			this.Stone.AnimationFinished = delegate(SsSprite s)
			{
				LssProc.ReleaseOnfinished(this.Stone);
				this.Stone.SetForceStopUpdateAlwaysAtEndFrame();
			};
		}
		if (this.Coin != null)
		{
			this.Coin.AnimationFinished = delegate(SsSprite s)
			{
				LssProc.ReleaseOnfinished(this.Coin);
				this.Coin.SetForceStopUpdateAlwaysAtEndFrame();
			};
		}
	}

	public void SetCoin(int num)
	{
		// Clamps to six digits: 1234567 becomes 999999. Negative values are not clamped.
		int num2 = 999999;
		if (num > num2)
		{
			num = num2;
		}
		// array[0] feeds num_100000, so the entries run from the highest place down to the ones
		// place.
		int[] array = num.SplitToTrimmedDigit(6);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_100000", 176, 552, 16, array[0]);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_10000", 176, 552, 16, array[1]);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_1000", 176, 552, 16, array[2]);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_100", 176, 552, 16, array[3]);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_10", 176, 552, 16, array[4]);
		this.Coin.SetPictAreaTemporaryForTrimmedDigit("num_1", 176, 552, 16, array[5]);
		this.Coin.SetForceStopUpdateAlwaysAtEndFrame();
	}

	/// <summary>
	/// Does the same as SetCoin on any sprite. It assigns the AnimationFinished handler itself,
	/// replacing any handler already set, because the target has not gone through OnStart.
	/// </summary>
	public static void SetCoinOtherTarget(SsSprite target, int num)
	{
		target.AnimationFinished = delegate(SsSprite s)
		{
			LssProc.ReleaseOnfinished(target);
			target.SetForceStopUpdateAlwaysAtEndFrame();
		};
		int num2 = 999999;
		if (num > num2)
		{
			num = num2;
		}
		int[] array = num.SplitToTrimmedDigit(6);
		target.SetPictAreaTemporaryForTrimmedDigit("num_100000", 176, 552, 16, array[0]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10000", 176, 552, 16, array[1]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1000", 176, 552, 16, array[2]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_100", 176, 552, 16, array[3]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_10", 176, 552, 16, array[4]);
		target.SetPictAreaTemporaryForTrimmedDigit("num_1", 176, 552, 16, array[5]);
		target.SetForceStopUpdateAlwaysAtEndFrame();
	}

	public void SetStone(int num)
	{
		// Stones have five places, so the cap is 99999.
		if (num > 99999)
		{
			num = 99999;
		}
		int[] array = num.SplitToTrimmedDigit(5);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_10000", 176, 552, 16, array[0]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_1000", 176, 552, 16, array[1]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_100", 176, 552, 16, array[2]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_10", 176, 552, 16, array[3]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_1", 176, 552, 16, array[4]);
		this.Stone.SetForceStopUpdateAlwaysAtEndFrame();
	}

	/// <summary>
	/// Writes to the Stone sprite under "num_t_" part names, so that sprite must carry both digit
	/// rows.
	/// </summary>
	public void SetTicket(int num)
	{
		if (num > 99999)
		{
			num = 99999;
		}
		int[] array = num.SplitToTrimmedDigit(5);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_t_10000", 176, 552, 16, array[0]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_t_1000", 176, 552, 16, array[1]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_t_100", 176, 552, 16, array[2]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_t_10", 176, 552, 16, array[3]);
		this.Stone.SetPictAreaTemporaryForTrimmedDigit("num_t_1", 176, 552, 16, array[4]);
		this.Stone.SetForceStopUpdateAlwaysAtEndFrame();
	}

	public SsSprite Stone;

	public SsSprite Coin;
}
