/*
 * A view that stores a minimum date, a maximum date, a selected date and a horizontal alignment,
 * raising a matching event when each is set. Each setter stores the value and then raises its
 * event, with no comparison to the old value, so setting an unchanged value still raises the
 * event. Date is write-only; SelectedDate can be assigned directly, and doing so raises no event.
 */
using System;

namespace Flow.Maui.Views;

public sealed class DateTimePicker : View
{
	public event EventHandler<DateTimeOffset> MinimumDateChanged;
	public event EventHandler<DateTimeOffset> MaximumDateChanged;
	public event EventHandler<DateTimeOffset> DateChanged;
	public event EventHandler<LayoutAlignment> HorizontalAlignmentChanged;

	public DateTime SelectedDate { get; set; }

    #region Properties
    DateTimeOffset minimumDate;
	public DateTimeOffset MinimumDate
	{
		// The bounds are only stored, never compared with each other or with the selected date.
		set => OnMinimumDateChanged(value);
		get => minimumDate;
	}

	DateTimeOffset maximumDate;
	public DateTimeOffset MaximumDate
	{
		set => OnMaximumDateChanged(value);
		get => maximumDate;
	}

	public DateTimeOffset Date
	{
		set => OnDateChanged(value);
	} 

	LayoutAlignment horizontalAlignment;
	public LayoutAlignment HorizontalAlignment
	{
		set => OnHorizontalAlignmentChanged(value);
		get => horizontalAlignment;
	}
    #endregion

    #region Methods
    void OnMinimumDateChanged(DateTimeOffset minimumDate)
    {
        this.minimumDate = minimumDate;
        MinimumDateChanged?.Invoke(this, minimumDate);
    }

    void OnMaximumDateChanged(DateTimeOffset maximumDate)
    {
		this.maximumDate = maximumDate;
        MaximumDateChanged?.Invoke(this, maximumDate);
    }

    void OnDateChanged(DateTimeOffset date)
	{
		// Converted to local time, so 12:00 at +02:00 on a UTC machine is stored as 10:00, while
		// DateChanged still receives the original offset value.
		this.SelectedDate = date.ToLocalTime().DateTime;
		DateChanged?.Invoke(this, date);
	}

    void OnHorizontalAlignmentChanged(LayoutAlignment aligment)
    {
        this.horizontalAlignment = aligment;
        HorizontalAlignmentChanged?.Invoke(this, aligment);
    }
    #endregion
}
