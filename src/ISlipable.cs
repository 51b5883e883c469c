/*
 * Enter and leave calls for slippery ground; Ice_Slippery raises them from its trigger.
 */
namespace balmy
{
    public interface ISlipable
    {
        void EnterSlippery();
        void LeaveSlippery();
    }
}
