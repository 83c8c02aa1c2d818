/*
 * Contract for one on/off switch that implementers let callers read and set.
 */
namespace SolmeRex
{
    public interface IStartupHelper
    {
        bool Enabled { set; get; }
    }
}
