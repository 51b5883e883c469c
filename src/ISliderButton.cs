/*
 * A button with an indexed selection: it can be initialised, set to an index or stepped in a
 * direction.
 */
namespace balmy
{
    public interface ISliderButton
    {
        void InitSliderButton();
        void SetSelection(int _index, bool _raiseChanged);
        void ChangeSelection(int _direction);
    }
}
