/*
 * A BaseItemViewModel with no ItemModel: the base receives null, with the null-forgiving operator
 * silencing the compiler warning.
 */
using Flow.Maui.Models;
using Flow.Maui.ViewModels;

namespace Flow.Maui.ViewModels;


public class ItemPlaceholderViewModel : BaseItemViewModel
{
    public ItemPlaceholderViewModel() : base(null!)
    {
    }
}
