/*
 * One offered room count; Passes requires a match only when On.
 */
namespace Dorvomex.RevitAsset.Filter;

public class AmountFilter
{
    public int Amount;
    public bool On;

    public AmountFilter(int amount, bool on)
    {
        this.Amount = amount;
        this.On = on;
    }
}
