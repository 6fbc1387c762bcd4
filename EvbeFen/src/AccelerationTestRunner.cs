/*
 * Times a vehicle's acceleration runs from a stream of logged speed samples and turns the run into
 * named performance results. MeasureAsync checks its input, marks the runner busy, raises
 * StateChanged and awaits RunContext.Execute on a thread-pool thread. Each sample reaches
 * OnLogData, whose state machine waits until speed rises from below the launch speed. It then
 * feeds UpdateResults, which interpolates crossing times, integrates distance and decides when the
 * run is done. _doneEvent is the shared completion signal: targets reached, cancellation, a log
 * error or OnStop can set it. BuildResults, FormatResult and ToNameValues then turn the stored
 * times and speeds into results and display text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.Logging;
using EvbeFen.Tools;

partial class AccelerationTestRunner : BaseService
{
    /// <summary>
    /// Speeds are whole km/h, so the mile-based thresholds are mph rounded to the nearest km/h: 30
    /// mph is 48.28 km/h, stored as 48.
    /// </summary>
    private const int Speed30MphKph = 48;

    private const int Speed60MphKph = 97;

    private const int Speed100MphKph = 161;

    private const int Speed130MphKph = 209;

    /// <summary>
    /// One mile is 1609.344 m, so a quarter mile is 402.336 m and a half mile is 804.672 m.
    /// </summary>
    private const float QuarterMileMeters = 402.336f;

    private const float HalfMileMeters = 804.672f;

    private const int Speed100Kph = 100;

    /// <summary>
    /// Width in milliseconds of each slot in _speedHistory. A sample at 350 ms falls in slot 3.
    /// </summary>
    private const int SpeedHistoryStepMs = 100;

    /// <summary>
    /// A run also ends once speed is more than DecelerationLimitKph below the speed recorded this
    /// many milliseconds earlier.
    /// </summary>
    private const int DecelerationWindowMs = 3000;

    private const int DecelerationLimitKph = 10;

    private EcuInfo2 _ecuInfo;

    private LogPoller _poller;

    /// <summary>
    /// Display label for each measure. AddResult uses these as the keys of the name/value output,
    /// so every measure that ToNameValues can emit needs an entry here.
    /// </summary>
    private static readonly IReadOnlyDictionary<PerfMeas, string> measureLabels = new Dictionary<PerfMeas, string>
    {
        [PerfMeas.Time0To30mph] = StringTable.GetString(39083),
        [PerfMeas.Time0To60mph] = StringTable.GetString(39074),
        [PerfMeas.Time0To100mph] = StringTable.GetString(39109),
        [PerfMeas.Time60To130mph] = StringTable.GetString(39145),
        [PerfMeas.Time0ToQuarterMile] = StringTable.GetString(40734),
        [PerfMeas.Time0ToHalfMile] = StringTable.GetString(40705),
        [PerfMeas.Time0To100kph] = StringTable.GetString(40760),
        [PerfMeas.Time0To200kph] = StringTable.GetString(40749),
        [PerfMeas.Time0To300kph] = StringTable.GetString(40738),
        [PerfMeas.Time100To200kph] = StringTable.GetString(40771),
        [PerfMeas.Time200To300kph] = StringTable.GetString(40886),
        [PerfMeas.Time0To400m] = StringTable.GetString(40497),
        [PerfMeas.SpeedMax] = StringTable.GetString(40644),
    };

    /// <summary>
    /// True from MeasureAsync's checks until its finally block. A second MeasureAsync call throws
    /// while this is set, and OnStop signals _doneEvent only while it is set.
    /// </summary>
    private bool _running;

    /// <summary>
    /// Current phase of OnLogData's state machine. MeasureAsync sets it to Starting before the
    /// background work begins.
    /// </summary>
    private RunState _state;

    /// <summary>
    /// Speed the vehicle must rise to from below before timing starts. Zero means a standing start,
    /// which OnLogData treats as needing at least 1 km/h.
    /// </summary>
    private int _launchSpeed;

    /// <summary>
    /// Speed and distance that TargetsReached compares against. A run completes only when both are
    /// strictly exceeded.
    /// </summary>
    private int _targetSpeed;

    private float _targetDistance;

    /// <summary>
    /// Raw sample time of the first timed sample. Later samples are made relative to it, so the
    /// run's times start at 0 ms.
    /// </summary>
    private int _startTimeMs;

    /// <summary>
    /// Previous sample's relative time, speed and accumulated distance in metres. UpdateResults
    /// interpolates between these and the current sample.
    /// </summary>
    private int _lastTimeMs;

    private int _lastSpeed;

    private float _distance;

    /// <summary>
    /// Manual-reset completion signal. It starts unset and is set by UpdateResults when the run is
    /// finished, by OnLogData on cancellation, by OnLogError and by OnStop during a run.
    /// </summary>
    private ManualResetEvent _doneEvent;

    /// <summary>
    /// Last exception passed to OnLogError, kept for whoever waits on _doneEvent.
    /// </summary>
    private Exception _error;

    private CancellationToken _cancelToken;

    /// <summary>
    /// Milliseconds from the start of timing to each threshold crossing. -1 means not yet crossed;
    /// ResetResults sets that and UpdateResults fills each field once.
    /// </summary>
    private int _time0To30mph;

    private int _time0To60mph;

    private int _time0To100mph;

    private int _time0To130mph;

    private int _time0To100kph;

    private int _time0To200kph;

    private int _time0To300kph;

    private int _timeQuarterMile;

    private int _timeHalfMile;

    private int _time400m;

    /// <summary>
    /// Speeds in km/h at the distance marks, interpolated at the same moment as the matching time.
    /// -1 means the mark has not been reached.
    /// </summary>
    private int _speedQuarterMile;

    private int _speedHalfMile;

    private int _speed400m;

    /// <summary>
    /// Highest sample speed so far. It starts at -1, so the first timed sample always sets it.
    /// </summary>
    private int _speedMax;

    /// <summary>
    /// Speed per SpeedHistoryStepMs slot, indexed by relative time / 100. UpdateResults uses it to
    /// look three seconds back.
    /// </summary>
    private List<int> _speedHistory;

    /// <summary>
    /// Raised with the new RunState. MeasureAsync raises it on the calling thread; the Raise
    /// methods are posted to the main thread.
    /// </summary>
    public event EventHandler<RunState> StateChanged;

    public static IReadOnlyDictionary<PerfMeas, string> MeasureLabels
    {
        get {
            return measureLabels;
        }
    }

    /// <summary>
    /// Log parameters for the run. MeasureAsync refuses to start while this is null.
    /// </summary>
    public LogParam[] LogParams { get; set; }

    public AccelerationTestRunner(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        _ecuInfo = provider.EcmEntry;
        
        // Created unsignalled, so a wait on it blocks until one of the completion paths sets it.
        _doneEvent = new ManualResetEvent(false);
    }

    /// <summary>
    /// If a measurement is in progress, sets the completion signal first so the wait for the run
    /// returns instead of blocking, then runs the base stop logic.
    /// </summary>
    protected override void OnStop()
    {
        int c;
        if (_running)
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if (c == 0)
        {
            _doneEvent.Set();
        }
        base.OnStop();
    }

    /// <summary>
    /// Rejects a null or empty measure list, a call while another run is active and a missing
    /// LogParams, in that order. It then does the blocking work off the calling thread and builds
    /// results only for the requested measures.
    /// </summary>
    public async Task<PerfResults> MeasureAsync(PerfMeas[] measures, CancellationToken cancelToken)
    {
        RunContext context = new RunContext();
        context.Owner = this;
        context.Measures = measures;
        context.CancelToken = cancelToken;

        if (context.Measures == null)
        {
            throw new ArgumentNullException(StringTable.GetString(38035));
        }
        if (context.Measures.Length == 0)
        {
            throw new ArgumentException(StringTable.GetString(38025), StringTable.GetString(38035));
        }
        int c;
        if (context.Owner._running)
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if (c == 0)
        {
            throw new Exception(StringTable.GetString(38090));
        }
        if (context.Owner.LogParams == null)
        {
            throw new InvalidOperationException(StringTable.GetString(39752));
        }
        // Set only after every check passes. A call that throws during validation leaves the flag
        // untouched, and the finally clears it even when Execute throws.
        context.Owner._running = true;
        try
        {
            context.Owner._state = RunState.Starting;
            // Raised synchronously on the caller's thread, so handlers see Starting before any
            // sample can change the state.
            context.Owner.StateChanged?.Invoke(context.Owner, context.Owner._state);
            // The awaited work runs on a thread-pool thread, so OnLogData and UpdateResults run
            // away from the caller. This is why state notifications from there are posted to the
            // main thread.
            await Task.Run(new Action(context.Execute));
            return context.Owner.BuildResults(context.Measures);
        }
        finally
        {
            context.Owner._running = false;
        }
    }

    /// <summary>
    /// Clears all per-run values. Every result gets the -1 "not reached" marker, and the history is
    /// seeded with 0 km/h for slot 0.
    /// </summary>
    private void ResetResults()
    {
        _startTimeMs = 0;
        _lastTimeMs = 0;
        _lastSpeed = 0;
        _distance = 0f;
        _speedHistory = new List<int>();
        // Slot 0 holds 0 km/h. RecordSpeed at time 0 finds the slot already present and does not
        // overwrite it, so later lookups into the first 100 ms return 0.
        _speedHistory.Add(0);
        _time0To30mph = -1;
        _time0To60mph = -1;
        _time0To100mph = -1;
        _time0To130mph = -1;
        _time0To100kph = -1;
        _time0To200kph = -1;
        _time0To300kph = -1;
        _timeQuarterMile = -1;
        _timeHalfMile = -1;
        _time400m = -1;
        _speedQuarterMile = -1;
        _speedHalfMile = -1;
        _speed400m = -1;
        _speedMax = -1;
    }

    /// <summary>
    /// Takes the largest speed and the largest distance any requested measure needs. For
    /// Time0To60mph plus Time0ToQuarterMile the result is 97 km/h and 402.336 m.
    /// </summary>
    private static void GetTargets(PerfMeas[] measures, out int targetSpeed, out float targetDistance)
    {
        targetSpeed = 0;
        targetDistance = 0f;
        foreach (PerfMeas measure in measures)
        {
            switch (measure)
            {
                case PerfMeas.Time0To30mph:
                    targetSpeed = Math.Max(targetSpeed, Speed30MphKph);
                    break;
                case PerfMeas.Time0To60mph:
                    targetSpeed = Math.Max(targetSpeed, Speed60MphKph);
                    break;
                case PerfMeas.Time0To100mph:
                    targetSpeed = Math.Max(targetSpeed, Speed100MphKph);
                    break;
                case PerfMeas.Time60To130mph:
                    targetSpeed = Math.Max(targetSpeed, Speed130MphKph);
                    break;
                case PerfMeas.Time0ToQuarterMile:
                    targetDistance = Math.Max(targetDistance, QuarterMileMeters);
                    break;
                case PerfMeas.Time0ToHalfMile:
                    targetDistance = Math.Max(targetDistance, HalfMileMeters);
                    break;
                case PerfMeas.Time0To100kph:
                    targetSpeed = Math.Max(targetSpeed, Speed100Kph);
                    break;
                case PerfMeas.Time0To200kph:
                    targetSpeed = Math.Max(targetSpeed, 200);
                    break;
                case PerfMeas.Time0To300kph:
                    targetSpeed = Math.Max(targetSpeed, 300);
                    break;
                case PerfMeas.Time100To200kph:
                    targetSpeed = Math.Max(targetSpeed, 200);
                    break;
                case PerfMeas.Time200To300kph:
                    targetSpeed = Math.Max(targetSpeed, 300);
                    break;
                case PerfMeas.Time0To400m:
                    targetDistance = Math.Max(targetDistance, 400f);
                    break;
                // Maximum speed has no target of its own; it is tracked for however long the other
                // targets keep the run going.
                case PerfMeas.SpeedMax:
                    break;
                default:
                    throw new Exception(StringTable.GetString(38284));
            }
        }
        // A list whose only measure is SpeedMax leaves both targets at zero and is rejected here.
        if ((targetSpeed == 0) && (targetDistance == 0f))
        {
            throw new Exception(StringTable.GetString(38320));
        }
    }

    /// <summary>
    /// Returns the lowest starting speed among the measures. Any measure other than the three
    /// in-motion ranges gives 0, so mixing Time0To60mph with Time100To200kph yields 0. An empty
    /// array returns int.MaxValue.
    /// </summary>
    private static int GetStartSpeed(PerfMeas[] measures)
    {
        int startSpeed = int.MaxValue;
        foreach (PerfMeas measure in measures)
        {
            switch (measure)
            {
                case PerfMeas.Time60To130mph:
                    {
                        startSpeed = Math.Min(startSpeed, Speed60MphKph);
                        break;
                    }
                case PerfMeas.Time100To200kph:
                    {
                        startSpeed = Math.Min(startSpeed, Speed100Kph);
                        break;
                    }
                case PerfMeas.Time200To300kph:
                    {
                        startSpeed = Math.Min(startSpeed, 200);
                        break;
                    }
                // Standing-start measures and SpeedMax all pull the start speed to zero.
                default:
                    {
                        startSpeed = Math.Min(startSpeed, 0);
                        break;
                    }
            }
        }
        return startSpeed;
    }

    /// <summary>
    /// Both comparisons are strict, so a zero distance target still requires some distance
    /// travelled, and a zero speed target requires a non-zero speed.
    /// </summary>
    private bool TargetsReached(int speed, float distance)
    {
        return speed > _targetSpeed && distance > _targetDistance;
    }

    /// <summary>
    /// Processes one timed sample with its time relative to the start. It fills any newly crossed
    /// thresholds by interpolating against the previous sample, integrates distance, records the
    /// speed and sets _doneEvent when targets are met or the vehicle slows.
    /// </summary>
    private void UpdateResults(int timeMs, int speed)
    {
        // Each threshold is filled only once, on the first sample at or above it. The crossing
        // time is interpolated between the previous and current samples rather than taking the
        // current sample's time.
        if (_time0To30mph == -1 && speed >= Speed30MphKph)
        {
            _time0To30mph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 48f);
        }

        if (_time0To60mph == -1 && speed >= Speed60MphKph)
        {
            _time0To60mph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 97f);
        }

        if (_time0To100mph == -1 && speed >= Speed100MphKph)
        {
            _time0To100mph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 161f);
        }

        if (_time0To130mph == -1 && speed >= Speed130MphKph)
        {
            _time0To130mph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 209f);
        }

        if (_time0To100kph == -1 && speed >= Speed100Kph)
        {
            _time0To100kph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 100f);
        }

        if (_time0To200kph == -1 && speed >= 200)
        {
            _time0To200kph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 200f);
        }

        if (_time0To300kph == -1 && speed >= 300)
        {
            _time0To300kph = Interpolate(_lastTimeMs, timeMs, _lastSpeed, speed, 300f);
        }

        // Distance uses the mean of the two speeds over the interval, converted from km/h to m/s.
        // Going from 90 to 100 km/h over 100 ms gives 95 km/h = 26.39 m/s × 0.1 s ≈ 2.64 m.
        int elapsedMs = timeMs - _lastTimeMs;
        float seconds = elapsedMs / 1000f;
        float speedDelta = speed - _lastSpeed;
        float averageSpeed = _lastSpeed + speedDelta / 2f;
        float metersPerSecond = averageSpeed * 1000f / 3600f;
        float distance = _distance + metersPerSecond * seconds;

        // Distance marks interpolate on distance, so both the time and the speed at the mark come
        // from the same fraction of the interval.
        if (_timeQuarterMile == -1 && distance >= QuarterMileMeters)
        {
            _timeQuarterMile = Interpolate(_lastTimeMs, timeMs, _distance, distance, QuarterMileMeters);
            _speedQuarterMile = Interpolate(_lastSpeed, speed, _distance, distance, QuarterMileMeters);
        }

        if (_timeHalfMile == -1 && distance >= HalfMileMeters)
        {
            _timeHalfMile = Interpolate(_lastTimeMs, timeMs, _distance, distance, HalfMileMeters);
            _speedHalfMile = Interpolate(_lastSpeed, speed, _distance, distance, HalfMileMeters);
        }

        if (_time400m == -1 && distance >= 400f)
        {
            _time400m = Interpolate(_lastTimeMs, timeMs, _distance, distance, 400f);
            _speed400m = Interpolate(_lastSpeed, speed, _distance, distance, 400f);
        }

        if (speed > _speedMax)
        {
            _speedMax = speed;
        }

        // The previous-sample values are replaced only after all interpolations have used them.
        _lastSpeed = speed;
        _lastTimeMs = timeMs;
        _distance = distance;
        // Recording before the look-back guarantees the history reaches the current slot, so
        // SpeedAt for a time 3000 ms earlier is always in range.
        RecordSpeed(timeMs, speed);

        bool done = false;
        if (TargetsReached(speed, distance))
        {
            done = true;
        }

        // Ends the run on a slowdown. If speed was 150 km/h three seconds ago and is 138 now, the
        // drop is 12 km/h, which exceeds 10, so the run is done even if targets were not reached.
        if (timeMs > DecelerationWindowMs)
        {
            int earlierTimeMs = timeMs - DecelerationWindowMs;
            int earlierSpeed = SpeedAt(earlierTimeMs);
            int speedDrop = earlierSpeed - speed;
            if (speedDrop > DecelerationLimitKph)
            {
                done = true;
            }
        }

        if (done)
        {
            _doneEvent.Set();
        }
    }

    /// <summary>
    /// Linear interpolation of a result (time or speed) at targetValue between two samples. From
    /// 2000 ms at 90 km/h to 2100 ms at 100 km/h, target 97 gives ratio 0.7 and returns 2070. It
    /// throws if the target lies outside the two values.
    /// </summary>
    private int Interpolate(int fromResult, int toResult, float fromValue, float toValue, float targetValue)
    {
        if ((fromValue > (targetValue)) || (targetValue > (toValue)))
        {
            throw new ArgumentException(StringTable.GetString(38381));
        }
        // Equal endpoints would divide by zero, so the earlier result is returned.
        if ((fromValue == (toValue)))
        {
            return fromResult;
        }
        float ratio = (targetValue - fromValue) / (toValue - fromValue);
        // The fractional part is truncated toward zero, so results round down to whole
        // milliseconds or km/h.
        return fromResult + ((int)((ratio) * (toResult - fromResult)));
    }

    /// <summary>
    /// Stores the first speed that lands in each 100 ms slot and ignores later samples in the same
    /// slot. Skipped slots are filled with the last stored speed. From [0], a sample of 20 km/h at
    /// 350 ms appends 0, 0, 20.
    /// </summary>
    private void RecordSpeed(int timeMs, int speed)
    {
        int index = (timeMs / SpeedHistoryStepMs);
        int count = _speedHistory.Count;
        if (index >= (count))
        {
            int previous;
            if ((count) == (0))
            {
                previous = 0;
            }
            else
            {
                previous = _speedHistory[count - 1];
            }
            for (int i = count; (i) < (index); (i)++)
            {
                _speedHistory.Add(previous);
            }
            _speedHistory.Add(speed);
        }
    }

    /// <summary>
    /// Returns the speed stored for the slot containing timeMs, and throws for a negative time or a
    /// slot not yet recorded.
    /// </summary>
    private int SpeedAt(int timeMs)
    {
        int index = timeMs / SpeedHistoryStepMs;
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(37905));
        }
        if ((index) >= (_speedHistory.Count))
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(37905));
        }
        return _speedHistory[index];
    }

    /// <summary>
    /// Copies only the requested, reached values into a new PerfResults; anything unreached keeps
    /// the PerfResults default. Range measures are differences of two from-zero times: a 60 mph
    /// time of 5200 and a 130 mph time of 14700 give 9500.
    /// </summary>
    private PerfResults BuildResults(PerfMeas[] measures)
    {
        PerfResults results = new PerfResults();
        foreach (PerfMeas measure in measures)
        {
            switch (measure)
            {
                case PerfMeas.Time0To30mph:
                    {
                        if ((_time0To30mph) != (-1))
                        {
                            results.Time0To30mph = _time0To30mph;
                        }
                        break;
                    }
                case PerfMeas.Time0To60mph:
                    {
                        if ((_time0To60mph) != (-1))
                        {
                            results.Time0To60mph = _time0To60mph;
                        }
                        break;
                    }
                case PerfMeas.Time0To100mph:
                    {
                        if ((_time0To100mph) != (-1))
                        {
                            results.Time0To100mph = _time0To100mph;
                        }
                        break;
                    }
                // The 130 mph time is the crossing of 209 km/h. Both crossings must exist, or the
                // range is left unset.
                case PerfMeas.Time60To130mph:
                    {
                        if (((_time0To60mph) == (-1)) || ((_time0To130mph) == (-1)))
                        {
                            break;
                        }
                        results.Time60To130mph = (_time0To130mph) - (_time0To60mph);
                        break;
                    }
                case PerfMeas.Time0ToQuarterMile:
                    { 
                        if (_timeQuarterMile != -1)
                        {
                            results.Time0ToQuarterMile = _timeQuarterMile;
                        }
                        // Time and speed at a distance mark are set together in UpdateResults, but
                        // each is copied on its own check.
                        if (_speedQuarterMile == -1)
                        {
                            break;
                        }
                        results.SpeedAtQuarterMileEnd = _speedQuarterMile;
                        break;
                    }
                case PerfMeas.Time0ToHalfMile:
                    {
                        if (_timeHalfMile != -1)
                        {
                            results.Time0ToHalfMile = _timeHalfMile;
                        }
                        if ((_speedHalfMile != -1))
                        {
                            results.SpeedAtHalfMileEnd = _speedHalfMile;
                        }
                        break;
                    }
                case PerfMeas.Time0To100kph:
                    {
                        if (_time0To100kph != -1)
                        {
                            results.Time0To100kph = _time0To100kph;
                        }
                        break;
                    }
                case PerfMeas.Time0To200kph:
                    {
                        if (_time0To200kph != -1)
                        {
                            results.Time0To200kph = _time0To200kph;
                        }
                        break;
                    }
                case PerfMeas.Time0To300kph:
                    {
                        if (_time0To300kph != -1)
                        {
                            results.Time0To300kph = _time0To300kph;
                        }
                        break;
                    }
                case PerfMeas.Time100To200kph:
                    {
                        if ((_time0To100kph == -1) || (_time0To200kph == -1))
                        {
                            break;
                        }
                        results.Time100To200kph = _time0To200kph - _time0To100kph;
                        break;
                    }
                case PerfMeas.Time200To300kph:
                    {
                        if (_time0To200kph == -1)
                        {
                            break;
                        }
                        if (_time0To300kph == -1)
                        {
                            break;
                        }
                        results.Time200To300kph = _time0To300kph - _time0To200kph;
                        break;
                    }
                case PerfMeas.Time0To400m:
                    {
                        if ((_time400m) != (-1))
                        {
                            results.Time0To400m = (_time400m);
                        }
                        if ((_speed400m) != (-1))
                        {
                            results.SpeedAt400MetersEnd = (_speed400m);
                        }
                        break;
                    }
                case PerfMeas.SpeedMax:
                    {
                        if ((_speedMax) != (-1))
                        {
                            results.SpeedMax = (_speedMax);
                        }
                        break;
                    }
                default:
                    throw new Exception(StringTable.GetString(38073));
            }
        }
        return results;
    }

    /// <summary>
    /// Handles each log sample. Cancellation ends the run; otherwise the sample drives the run
    /// state machine.
    /// </summary>
    private void OnLogData(object sender, ChannelConfig data)
    {
        int n;
        if (_cancelToken.IsCancellationRequested)
        {
            n = 0;
        }
        else
        {
            n = 1;
        }
        // Cancellation is noticed only when a sample arrives. The sample is discarded and the run
        // is signalled complete.
        if (n == 0)
        {
            _doneEvent.Set();
            return;
        }
        TimeSpan interval = data.Interval;
        int timeMs = (int)interval.TotalMilliseconds;
        // Speed is the first primary channel value, truncated to whole km/h.
        int speed = (int)data.Primary[0].Value;
        switch (_state)
        {
            // The first sample decides the start state. A standing-start run that is already
            // moving goes to Accelerating, a rolling run already at launch speed goes to Reached,
            // and anything else goes to Waiting.
            case RunState.Starting:
                {
                    if (_launchSpeed == 0 && speed > 0)
                    {
                        _state = RunState.Accelerating;
                    }
                    else if (_launchSpeed > 0 && speed >= _launchSpeed)
                    {
                        _state = RunState.Reached;
                    }
                    else
                    {
                        _state = RunState.Waiting;
                    }
                    AppHost.RunOnMainThread(new Action(RaiseInitialState));
                    return;
                }
            // Already moving at the start of a standing-start run: samples are ignored until the
            // vehicle stops, then it waits for a fresh launch.
            case RunState.Accelerating:
                {
                    if (speed != 0)
                    {
                        break;
                    }
                    _state = RunState.Waiting;
                    AppHost.RunOnMainThread(new Action(RaiseLaunchLost));
                    return;
                }
            // Already at or above launch speed: samples are ignored until speed falls below it, so
            // timing always begins with a rise through the launch speed.
            case RunState.Reached:
                {
                    if (speed >= _launchSpeed)
                    {
                        break;
                    }
                    _state = RunState.Waiting;
                    AppHost.RunOnMainThread(new Action(RaiseSpeedDropped));
                    return;
                }
            // Timing starts with the first sample at or above the launch speed, or at 1 km/h for a
            // standing start.
            case RunState.Waiting:
                {
                    int minimumSpeed = _launchSpeed;
                    if (minimumSpeed == 0)
                    {
                        minimumSpeed = 1;
                    }
                    if (speed < minimumSpeed)
                    {
                        break;
                    }
                    // Aborted is the state in which samples are timed. The start sample's raw time
                    // becomes the zero point for all later samples.
                    _startTimeMs = timeMs;
                    _state = RunState.Aborted;
                    AppHost.RunOnMainThread(new Action(RaiseRunStarted));
                    // The start sample is fed as time 0, and it is interpolated from the reset
                    // values of 0 ms and 0 km/h.
                    UpdateResults(0, speed);
                    return;
                }
            // Times every later sample relative to the start. This continues until the completion
            // signal is acted on.
            case RunState.Aborted:
                {
                    timeMs -= _startTimeMs;
                    UpdateResults(timeMs, speed);
                    break;
                }
            default:
                return;
        }
    }

    /// <summary>
    /// Stores the error and releases the waiter, so a log failure ends the run instead of leaving
    /// it blocked.
    /// </summary>
    private void OnLogError(object sender, Exception error)
    {
        _error = error;
        _doneEvent.Set();
    }

    /// <summary>
    /// Reports whether any parameter's name starts with the prefix that FindLogParam looks for.
    /// </summary>
    public static bool ContainsLogParam(IEnumerable<LogParam> logParams)
    {
        return (null != FindLogParam(logParams));
    }

    /// <summary>
    /// Returns the first parameter whose name begins with a fixed prefix, compared with invariant
    /// culture and ignoring case, or null if none matches.
    /// </summary>
    private static LogParam FindLogParam(IEnumerable<LogParam> logParams)
    {

        return logParams.FirstOrDefault(p => p.Name.

            StartsWith(StringTable.GetString(39445),

            StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Builds label/text pairs for display. A zero time or speed is treated as not measured and is
    /// left out, so the output has one entry per non-zero field.
    /// </summary>
    public static NameValueCollection ToNameValues(PerfResults results)
    {
        NameValueCollection values = new NameValueCollection();
        if ((results.Time0To30mph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To30mph);
        }
        if ((results.Time0To60mph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To60mph);
        }
        if ((results.Time0To100mph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To100mph);
        }
        if ((results.Time60To130mph) != (0))
        {
            AddResult(values, results, PerfMeas.Time60To130mph);
        }
        if ((results.Time0ToQuarterMile) != (0))
        {
            AddResult(values, results, PerfMeas.Time0ToQuarterMile);
        }
        if ((results.Time0ToHalfMile) != (0))
        {
            AddResult(values, results, PerfMeas.Time0ToHalfMile);
        }
        if ((results.Time0To100kph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To100kph);
        }
        if ((results.Time0To200kph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To200kph);
        }
        if ((results.Time0To300kph) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To300kph);
        }
        if ((results.Time100To200kph) != (0))
        {
            AddResult(values, results, PerfMeas.Time100To200kph);
        }
        if ((results.Time200To300kph) != (0))
        {
            AddResult(values, results, PerfMeas.Time200To300kph);
        }
        if ((results.Time0To400m) != (0))
        {
            AddResult(values, results, PerfMeas.Time0To400m);
        }
        if ((results.SpeedMax) != (0))
        {
            AddResult(values, results, PerfMeas.SpeedMax);
        }
        return values;
    }

    /// <summary>
    /// Pairs the measure's label with its formatted value. A measure missing from MeasureLabels
    /// would throw here.
    /// </summary>
    private static void AddResult(NameValueCollection values, PerfResults results, PerfMeas measure)
    {
        string label = MeasureLabels[measure];
        string text = FormatResult(measure, results);
        values.Add(label, text);
    }

    /// <summary>
    /// Formats one measure's value, with fixed strings for null results and unrecognised measures.
    /// Quarter- and half-mile end speeds are shown in mph, and the 400 m end speed in km/h.
    /// </summary>
    public static string FormatResult(PerfMeas measure, PerfResults results)
    {
        if ((results == null))
        {
            return StringTable.GetString(39782);
        }
        switch (measure)
        {
            case PerfMeas.Time0To30mph:
                return FormatTime(results.Time0To30mph);
            case PerfMeas.Time0To60mph:
                return FormatTime(results.Time0To60mph);
            case PerfMeas.Time0To100mph:
                return FormatTime(results.Time0To100mph);
            case PerfMeas.Time60To130mph:
                return FormatTime(results.Time60To130mph);
            case PerfMeas.Time0ToQuarterMile:
                return FormatTimeAndSpeed(results.Time0ToQuarterMile, results.SpeedAtQuarterMileEnd, true);
            case PerfMeas.Time0ToHalfMile:
                return FormatTimeAndSpeed(results.Time0ToHalfMile, results.SpeedAtHalfMileEnd, true);
            case PerfMeas.Time0To100kph:
                return FormatTime(results.Time0To100kph);
            case PerfMeas.Time0To200kph:
                return FormatTime(results.Time0To200kph);
            case PerfMeas.Time0To300kph:
                return FormatTime(results.Time0To300kph);
            case PerfMeas.Time100To200kph:
                return FormatTime(results.Time100To200kph);
            case PerfMeas.Time200To300kph:
                return FormatTime(results.Time200To300kph);
            case PerfMeas.Time0To400m:
                return FormatTimeAndSpeed(results.Time0To400m, results.SpeedAt400MetersEnd, false);
            case PerfMeas.SpeedMax:
                return FormatSpeed(results.SpeedMax);
        }
        return StringTable.GetString(39851);
    }

    /// <summary>
    /// Shows milliseconds as seconds with decimal precision, for example 5230 becomes 5.23. Zero
    /// gives a fixed placeholder string.
    /// </summary>
    private static string FormatTime(int timeMs)
    {
        int c;

        if ((timeMs) != (0))
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if (c == 0)
        {
            decimal seconds = (decimal)timeMs / 1000;
            return string.Format(StringTable.GetString(39454), seconds);
        }
        return StringTable.GetString(39589);
    }

    /// <summary>
    /// Formats an elapsed time together with the end speed. Zero time gives a placeholder even if a
    /// speed is present.
    /// </summary>
    private static string FormatTimeAndSpeed(int timeMs, int speed, bool inMph)
    {
        int c;

        if ((timeMs) != (0))

            c = 0;

        else
            c = 1;

        if (c == 0)
        {
            decimal seconds = (decimal)timeMs / 1000;
            int e;
            if (inMph)
            {
                e = 0;
            }
            else
            {
                e = 1;
            }
            if (e == 0)
            {
                // km/h to mph, truncated: 130 km/h / 1.609344 = 80.78, shown as 80.
                int mph = (int)(speed / 1.609344);
                return string.Format(StringTable.GetString(39636), seconds, mph);
            }
            return string.Format(StringTable.GetString(39256), seconds, speed);
        }
        return StringTable.GetString(39336);
    }

    /// <summary>
    /// Zero speed gives a fixed placeholder; any other value is formatted as is.
    /// </summary>
    private static string FormatSpeed(int speed)
    {
        int c;
        if (((speed) != (0)))
        {
            c = 0;
        }
        else
        {
            c = 1;
        }
        if (c == 0)
        {
            return string.Format(StringTable.GetString(38943), speed);
        }
        return StringTable.GetString(38954);
    }

    /// <summary>
    /// Each Raise method is posted to the main thread and reports _state as it is when the main
    /// thread runs it, not when the call was queued.
    /// </summary>
    private void RaiseInitialState()
    {
        StateChanged?.Invoke(this, _state);
    }

    private void RaiseLaunchLost()
    {
        StateChanged?.Invoke(this, _state);
    }

    private void RaiseSpeedDropped()
    {
        StateChanged?.Invoke(this, _state);
    }

    private void RaiseRunStarted()
    {
        StateChanged?.Invoke(this, _state);
    }

    private sealed partial class RunContext
    {
        /// <summary>
        /// Carries the runner, measures and cancellation token for the background work started by
        /// MeasureAsync.
        /// </summary>
        public AccelerationTestRunner Owner;

        public CancellationToken CancelToken;

        public PerfMeas[] Measures;
    }

    /// <summary>
    /// Phases of OnLogData's state machine. Starting classifies the first sample; Accelerating and
    /// Reached wait for the vehicle to get below the launch speed; Waiting waits for it to rise
    /// through.
    /// </summary>
    public enum RunState

    {
        Starting,
        Accelerating,

        Reached,

        Waiting,

        /// <summary>
        /// The state in which samples are timed and passed to UpdateResults.
        /// </summary>
        Aborted,

    }
}
