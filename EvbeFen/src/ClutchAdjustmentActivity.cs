/*
 * Shows four signed counters read from the device and lets the user step each one up or down, or
 * reset all of them to zero. The counters are fetched once on a fresh start and kept in a shared
 * block that the step and reset handlers change before writing each new value to the device and
 * refreshing its label. Each device call runs fire-and-forget from a button or from creation,
 * behind a progress indicator, and any exception is reported as an error message.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using System.Threading.Tasks;

[Activity(Label = "Clutch manual adjustment")]
class ClutchAdjustmentActivity : PresenterActivity
{
    /// <summary>
    /// Tells the base activity to host the nested view class below, which holds the screen's state
    /// and logic.
    /// </summary>
    protected override Type PresenterType { get { return typeof(ClutchAdjustmentView); } }

    private class ClutchAdjustmentView : ActivityHostBase<ClutchAdjustmentActivity>
    {
        CounterBlock values;
        /// <summary>
        /// Set only after the first device read succeeds, so a recreated screen does not draw
        /// labels from a block that was never filled.
        /// </summary>
        bool IsInitializeCompleted = false;

        TextView lblValue1, lblValue2, lblValue3, lblValue4;

        TcmDataReader Reader { get; set; }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.clutch);
            Activity.SetActionBar(Activity.FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));

            lblValue1 = Activity.FindViewById<TextView>(Resource.Id.lblValue1);
            lblValue2 = Activity.FindViewById<TextView>(Resource.Id.lblValue2);
            lblValue3 = Activity.FindViewById<TextView>(Resource.Id.lblValue3);
            lblValue4 = Activity.FindViewById<TextView>(Resource.Id.lblValue4);

            Activity.FindViewById<Button>(Resource.Id.btnReset).Click += BtnReset_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue1Up).Click += BtnValue1Up_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue1Down).Click += BtnValue1Down_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue2Up).Click += BtnValue2Up_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue2Down).Click += BtnValue2Down_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue3Up).Click += BtnValue3Up_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue3Down).Click += BtnValue3Down_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue4Up).Click += BtnValue4Up_Click;
            Activity.FindViewById<Button>(Resource.Id.btnValue4Down).Click += BtnValue4Down_Click;

            // The cast throws if the current device is of another type.
            Reader = (TcmDataReader)LoggingPreferencesManager.Instance.Device;

            // Only a fresh start reads from the device; otherwise the labels are refilled from the
            // block already held, if the first read finished.
            if (Activity.IsFreshStart)
            {
                TaskExtensions.Forget(InitializeData());
                return;
            }

            if (IsInitializeCompleted)
                UpdateLables(values);
        }

        private void BtnValue1Up_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command1, 1));

        private void BtnValue1Down_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command1, -1));

        private void BtnValue2Up_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command2, 1));

        private void BtnValue2Down_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command2, -1));

        private void BtnValue3Up_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command3, 1));

        private void BtnValue3Down_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command3, -1));

        private void BtnValue4Up_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command4, 1));

        private void BtnValue4Down_Click(object sender, EventArgs e) => TaskExtensions.Forget(UpdateParameter(ByteCommand.Command4, -1));

        private void BtnReset_Click(object sender, EventArgs e) => TaskExtensions.Forget(ResetValues());

        /// <summary>
        /// Adds the step to the chosen counter's held value and checks the range before changing
        /// anything. For example, 7 plus 1 gives 8, which fails the check, so nothing is stored,
        /// written or shown. Starting from -3, a step of -1 gives -4, which is stored, written to
        /// the device and then shown. A command other than these four changes nothing.
        /// </summary>
        private async Task UpdateParameter(ByteCommand command, int increment)
        {
            Activity.ShowProgress(null, -1);
            try
            {
                int value;
                switch (command)
                {
                    case ByteCommand.Command1:
                        value = values.Counter1 + increment;
                        if (!Validate(value))
                            break;
                        values.Counter1 = value;
                        await Reader.WriteSegmentAsync(command, value);
                        SetValue(lblValue1, value);
                        break;
                    case ByteCommand.Command2:
                        value = values.Counter2 + increment;
                        if (!Validate(value))
                            break;
                        values.Counter2 = value;
                        await Reader.WriteSegmentAsync(command, value);
                        SetValue(lblValue2, value);
                        break;
                    case ByteCommand.Command3:
                        value = values.Counter3 + increment;
                        if (!Validate(value))
                            break;
                        values.Counter3 = value;
                        await Reader.WriteSegmentAsync(command, value);
                        SetValue(lblValue3, value);
                        break;
                    case ByteCommand.Command4:
                        value = values.Counter4 + increment;
                        if (!Validate(value))
                            break;
                        values.Counter4 = value;
                        await Reader.WriteSegmentAsync(command, value);
                        SetValue(lblValue4, value);
                        break;
                }
                Activity.HideProgress();
            }
            catch (System.Exception exc) { Activity.ShowErrorMessage(exc.Message); }
        }

        /// <summary>
        /// The labels are drawn from the result before it is stored and the flag is set. If the
        /// read throws, the flag stays false and only the error message is shown.
        /// </summary>
        async Task InitializeData()
        {
            Activity.ShowProgress(null, -1);
            try
            {
                var result = await Reader.ReadVersionAsync();
                UpdateLables(result);
                values = result;
                IsInitializeCompleted = true;
                Activity.HideProgress();
            }
            catch (System.Exception exc)
            {
                Activity.ShowErrorMessage(exc.Message);
            }
        }

        /// <summary>
        /// Writes the counters one at a time in order. If a write throws, the counters after it are
        /// neither zeroed nor written.
        /// </summary>
        async Task ResetValues()
        {
            Activity.ShowProgress(null, -1);
            try
            {
                values.Counter1 = 0;
                await Reader.WriteSegmentAsync(ByteCommand.Command1, 0);
                SetValue(lblValue1, 0);

                values.Counter2 = 0;
                await Reader.WriteSegmentAsync(ByteCommand.Command2, 0);
                SetValue(lblValue2, 0);

                values.Counter3 = 0;
                await Reader.WriteSegmentAsync(ByteCommand.Command3, 0);
                SetValue(lblValue3, 0);

                values.Counter4 = 0;
                await Reader.WriteSegmentAsync(ByteCommand.Command4, 0);
                SetValue(lblValue4, 0);

                Activity.HideProgress();
            }
            catch (Exception exc) { Activity.ShowErrorMessage(exc.Message); }
        }

        /// <summary>
        /// The format gives positive values a plus sign, so 3 shows as "+3", -2 as "-2" and 0 as
        /// "0".
        /// </summary>
        void SetValue(TextView label, int value) => label.Text = value.ToString("+#;-#;0");

        void UpdateLables(CounterBlock param)
        {
            SetValue(lblValue1, param.Counter1);
            SetValue(lblValue2, param.Counter2);
            SetValue(lblValue3, param.Counter3);
            SetValue(lblValue4, param.Counter4);
        }

        /// <summary>
        /// Inclusive range, so counters take the 15 values from -7 to 7.
        /// </summary>
        private static bool Validate(int value) => value >= -7 && value <= 7;
    }

}
