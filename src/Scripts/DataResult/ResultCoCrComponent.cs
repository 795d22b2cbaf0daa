/// <summary>
/// Shows a coin count and three crystal counts as rows of per-digit parts on MainSprite, with a
/// second row of increase values under each. InitResultData keeps the result, draws the before
/// values, sets each increase to zero and stores one float multiplier per counter from the result's
/// Diff methods. SetDataInFrame is then called with a growing frame number, and it redraws the
/// increases as multiplier times frame, so they count up. SetResultData draws the exact
/// after-minus-before values for the final state. The multipliers start at zero, so SetDataInFrame
/// draws zeros until InitResultData has run with a non-null result.
/// </summary>
public class ResultCoCrComponent : LocalMono
{
	public SsSprite MainSprite;

	/// <summary>
	/// Kept so that SetResultData can redraw the final values later. When it is null, SetResultData
	/// does nothing.
	/// </summary>
	private PlayGrowExpResult result;

	/// <summary>
	/// This multiplier, and the next three, is stored as a float so a fractional step per frame
	/// still adds up over many frames before the product is truncated.
	/// </summary>
	private float dCoin;

	private float dCryS;

	private float dCryM;

	private float dCryL;

	/// <summary>
	/// Total is passed unchanged to each Diff method. The result decides how Total shapes the
	/// multipliers.
	/// </summary>
	public void InitResultData(PlayGrowExpResult growForResult, int Total)
	{
		result = growForResult;
		// A null result zeroes both rows and all four multipliers, so any later SetDataInFrame
		// call also keeps drawing 0.
		if(result == null)
		{
			SetCoin(0);
			SetCrystalS(0);
			SetCrystalM(0);
			SetCrystalL(0);
			dCoin = 0;
			dCryS = 0;
			dCryM = 0;
			dCryL = 0;

			SetCoinP(0);
			SetCrystalSP(0);
			SetCrystalMP(0);
			SetCrystalLP(0);
			return;
		}
		SetCoin(result.BeforeCoin);
		SetCrystalS(result.BeforeCryS);
		SetCrystalM(result.BeforeCryM);
		SetCrystalL(result.BeforeCryL);

		// These multipliers are read only by SetDataInFrame.
		dCoin = result.DiffCoin(Total);
		dCryS = result.DiffCryS(Total);
		dCryM = result.DiffCryM(Total);
		dCryL = result.DiffCryL(Total);

		// The increase rows start at zero so the count-up animation begins from nothing.
		SetCoinP(0);
		SetCrystalSP(0);
		SetCrystalMP(0);
		SetCrystalLP(0);
	}

	/// <summary>
	/// Each product is cast to int, which truncates toward zero. For example, with dCoin = 2.5 at
	/// frame 3 the value is 7.5, and the coin row shows 7.
	/// </summary>
	public void SetDataInFrame(int currentFrame)
	{
		this.SetCoinP((int)(dCoin * currentFrame));
		this.SetCrystalSP((int)(dCryS * currentFrame));
		this.SetCrystalMP((int)(dCryM * currentFrame));
		this.SetCrystalLP((int)(dCryL * currentFrame));
	}

	/// <summary>
	/// Draws the exact differences rather than a truncated product, so the increase rows end on the
	/// true totals whatever frame was reached.
	/// </summary>
	public void SetResultData()
	{
		if (result == null)
			return;

		SetCoin(result.BeforeCoin);
		SetCrystalS(result.BeforeCryS);
		SetCrystalM(result.BeforeCryM);
		SetCrystalL(result.BeforeCryL);

		this.SetCoinP(result.AfterCoin - result.BeforeCoin);
		this.SetCrystalSP(result.AfterCryS - result.BeforeCryS);
		this.SetCrystalMP(result.AfterCryM - result.BeforeCryM);
		this.SetCrystalLP(result.AfterCryL - result.BeforeCryL);
	}
	
	private void SetCoin(int coin)
	{
		SetCoinProc(MainSprite, coin);
	}

	/// <summary>
	/// This method is static and takes the sprite as an argument, so it can draw a coin count on
	/// any sprite that has the same part names. digit[0] goes to the part named for 100000, and
	/// digit[5] goes to the part named for 1.
	/// </summary>
	public static void SetCoinProc(SsSprite TheSprite, int coin)
	{
		int maxCoin = 999999;
		// Values above six digits are capped. For example, 1234567 is drawn as 999999.
		if(coin > maxCoin)
			coin = maxCoin;
		int[] digit = coin.SplitToTrimmedDigit(6);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_100000", 856, 88, 16, digit[0]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_10000", 856, 88, 16, digit[1]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_1000", 856, 88, 16, digit[2]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_100", 856, 88, 16, digit[3]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_10", 856, 88, 16, digit[4]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_1", 856, 88, 16, digit[5]);
	}

	/// <summary>
	/// Each crystal counter fills five digit parts, with digit[0] in the part named for 10000. The
	/// medium and large counters work the same way.
	/// </summary>
	private void SetCrystalS(int crys)
	{
		int[] digit = crys.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_10000", 854, 88, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_1000", 854, 88, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_100", 854, 88, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_10", 854, 88, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_1", 854, 88, 16, digit[4]);
	}

	private void SetCrystalM(int crym)
	{
		int[] digit = crym.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_10000", 854, 88, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_1000", 854, 88, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_100", 854, 88, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_10", 854, 88, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_1", 854, 88, 16, digit[4]);
	}

	private void SetCrystalL(int cryl)
	{
		int[] digit = cryl.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_10000", 854, 88, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_1000", 854, 88, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_100", 854, 88, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_10", 854, 88, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_1", 854, 88, 16, digit[4]);
	}


	private void SetCoinP(int coin)
	{
		SetCoinPlusProc(MainSprite, coin);
	}

	/// <summary>
	/// This static method also takes any sprite. It uses five digit parts, one fewer than the coin
	/// count.
	/// </summary>
	public static void SetCoinPlusProc(SsSprite TheSprite, int coin)
	{
		int[] digit = coin.SplitToTrimmedDigit(5);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_p_10000", 632, 112, 16, digit[0]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_p_1000", 632, 112, 16, digit[1]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_p_100", 632, 112, 16, digit[2]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_p_10", 632, 112, 16, digit[3]);
		TheSprite.SetPictAreaTemporaryForTrimmedDigit("num_co_p_1", 632, 112, 16, digit[4]);
	}

	/// <summary>
	/// The crystal increase rows use parts whose names carry the extra _p, so they never overwrite
	/// the before values.
	/// </summary>
	private void SetCrystalSP(int crys)
	{
		int[] digit = crys.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_p_10000", 630, 112, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_p_1000", 630, 112, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_p_100", 630, 112, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_p_10", 630, 112, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_s_p_1", 630, 112, 16, digit[4]);
	}

	private void SetCrystalMP(int crym)
	{
		int[] digit = crym.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_p_10000", 630, 112, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_p_1000", 630, 112, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_p_100", 630, 112, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_p_10", 630, 112, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_m_p_1", 630, 112, 16, digit[4]);
	}

	private void SetCrystalLP(int cryl)
	{
		int[] digit = cryl.SplitToTrimmedDigit(5);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_p_10000", 630, 112, 16, digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_p_1000", 630, 112, 16, digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_p_100", 630, 112, 16, digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_p_10", 630, 112, 16, digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_cr_l_p_1", 630, 112, 16, digit[4]);
	}

	protected override void OnStart()
	{
		base.OnStart();
	}
}
