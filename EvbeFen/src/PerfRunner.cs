/*
 * Measures acceleration runs from a stream of timed speed samples and turns the results into
 * display strings. MeasureAsync checks the request, resets the trap fields and runs Reset and
 * Capture on a worker thread, then builds a PerfResults from the traps that were reached. OnData
 * drives a state machine. It waits for the car to be at rest or below the start speed, takes the
 * first sample at or above the start speed as time zero, and then passes each later sample to
 * Track. Track interpolates the time at each speed and distance threshold, integrates distance and
 * signals done when the run should end. The static helpers key and format PerfResults values
 * through ResultKeys.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.Logging;
using EvbeFen.Tools;

internal partial class PerfRunner : Activatable
{
   	/// <summary>
   	/// Mph thresholds are held as whole kph, the unit the samples are compared in: 30 mph is 48.3
   	/// kph, truncated to 48, and 130 mph is 209.2 kph, stored as 209.
   	/// </summary>
   	const int Speed30Mph = 48, Speed60Mph = 97, Speed100Mph = 161, Speed130Mph = 209;
   	/// <summary>
   	/// Quarter and half mile in metres, the unit in which Track accumulates distance.
   	/// </summary>
   	const float QuarterMile = 402.336f, HalfMile = 804.672f;
   	/// <summary>
   	/// Step is both the 100 kph target and the width in milliseconds of each speedHistory bucket.
   	/// LagMs and SpeedDropKph set the fall-off stop: a drop of more than 10 kph against the speed
   	/// 3000 ms earlier.
   	/// </summary>
   	const int Step = 100, LagMs = 3000, SpeedDropKph = 10;

	/// <summary>
	/// Maps each measure to its PerfResults property name, which ToNameValues uses as the
	/// collection key.
	/// </summary>
	static readonly IReadOnlyDictionary<PerfMeas, string> resultKeys  = new Dictionary<PerfMeas, string>
	{
		{ PerfMeas.Time0To30mph, nameof(PerfResults.Time0To30mph) },
		{ PerfMeas.Time0To60mph, nameof(PerfResults.Time0To60mph) },
		{ PerfMeas.Time0To100mph, nameof(PerfResults.Time0To100mph) },
		{ PerfMeas.Time60To130mph, nameof(PerfResults.Time60To130mph) },
		{ PerfMeas.Time0ToQuarterMile, nameof(PerfResults.Time0ToQuarterMile) },
		{ PerfMeas.Time0ToHalfMile, nameof(PerfResults.Time0ToHalfMile) },
		{ PerfMeas.Time0To100kph, nameof(PerfResults.Time0To100kph) },
		{ PerfMeas.Time0To200kph, nameof(PerfResults.Time0To200kph) },
		{ PerfMeas.Time0To300kph, nameof(PerfResults.Time0To300kph) },
		{ PerfMeas.Time100To200kph, nameof(PerfResults.Time100To200kph) },
		{ PerfMeas.Time200To300kph, nameof(PerfResults.Time200To300kph) },
		{ PerfMeas.Time0To400m, nameof(PerfResults.Time0To400m) },
		{ PerfMeas.SpeedMax, nameof(PerfResults.SpeedMax) }
	};

	public static IReadOnlyDictionary<PerfMeas, string> ResultKeys => resultKeys;

    private EcuDefinition ecm;
    private DataLogger2 logger;
    private bool running;
    public event EventHandler<RunState> StateChanged;
    private RunState state;
    private int startSpeed; //speed start meas
    /// <summary>
    /// IsBeyondLimits requires the speed to exceed minSpeed and the distance to exceed minDistance,
    /// both strictly.
    /// </summary>
    private int minSpeed;
    private float minDistance;
    /// <summary>
    /// Data interval, in milliseconds, of the first tracked sample; every time passed to Track is
    /// relative to it.
    /// </summary>
    private int startTimeMs;

    /// <summary>
    /// time, speed and distance of the previous sample
    /// </summary>
    private int lastTime, lastSpeed;
    private float lastDistance;
    /// <summary>
    /// Created unsignalled; Track, OnError, OnLeft during a run and OnData on cancellation all set
    /// it.
    /// </summary>
    private ManualResetEvent done;
    private Exception error;

    private System.Threading.CancellationToken cancelToken;

    /// <summary>
    /// Times are in milliseconds from startTimeMs and speeds in kph; -1 means not yet reached, and
    /// Track fills each one only at the first crossing.
    /// </summary>
    private int time30Mph, time60Mph, time100Mph, time130Mph, time100Kph, time200Kph, time300Kph,
        timeQuarterMile, timeHalfMile, time400m, speedQuarterMile, speedHalfMile, speed400m, maxSpeed;
    /// <summary>
    /// Holds one speed per 100 ms bucket (index = time / Step), so Track can look back LagMs for
    /// the fall-off check.
    /// </summary>
    private List<int> speedHistory;

    private LogParam[] logParams;

    public LogParam[] LogParams
    {
	    get => logParams;
	    set => logParams = value;
    }

    public PerfRunner(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
	    ecm = profile.Ecm;
	    done = new ManualResetEvent(false);
    }

    protected override void OnLeft()
    {
	    // While a run is in progress, leaving sets done so the run ends rather than waiting for
	    // more data.
	    if (running)
	    {
		    done.Set();
	    }
	    base.OnLeft();
    }

    /// <param name="measures">array of results to compute - will automatically add speed or distance as required </param>
    public async Task<PerfResults> MeasureAsync(PerfMeas[] measures, CancellationToken token)
    {
	    if (measures == null)
	    {
		    throw new ArgumentNullException(nameof(measures));
	    }

	    if (measures.Length == 0)
	    {
		    throw new ArgumentException("Empty", nameof(measures));
	    }

	    // running is set before the first await and cleared in finally, so a second call during a
	    // run throws, and a run that failed still frees the runner.
	    if (running)
	    {
		    throw new Exception("already running: perf");
	    }

	    if (LogParams == null)
	    {
		    throw new InvalidOperationException("Params not set");
	    }

	    running = true;
	    try
	    {
		    state = RunState.Idle;
		    StateChanged?.Invoke( this, state );
		    // Reset and Capture run on a thread-pool thread, and the trap fields are read only
		    // after that work completes.
		    await System.Threading.Tasks.Task.Run(() =>
		    {
			    this.Reset();

			    Capture(token, measures);
		    });
		    return GetResults(measures);
	    }
	    finally
	    {
		    running = false;
	    }
    }

    private void Reset()
    {
	    // Every trap goes back to -1, and the history is seeded with 0 at bucket 0 so the first
	    // look-back always finds an entry.
	    startTimeMs = 0;
	    lastTime = 0;
	    lastSpeed = 0;
	    lastDistance = 0;
	    time30Mph = -1;
	    time60Mph = -1;
	    time100Mph = -1;
	    time130Mph = -1;
	    time100Kph = -1;
	    time200Kph = -1;
	    time300Kph = -1;
	    timeQuarterMile = -1;
	    timeHalfMile = -1;
	    time400m = -1;
	    speedQuarterMile = -1;
	    speedHalfMile = -1;
	    speed400m = -1;
	    maxSpeed = -1;
	    speedHistory = new List<int>();
	    speedHistory.Add(0);
    }

    /// <summary>
    /// Takes the largest speed and distance target over all measures. For example, {Time0To60mph,
    /// Time0ToQuarterMile} gives 97 kph and 402.336 m. An unknown measure throws.
    /// </summary>
    private static void GetLimits(PerfMeas[] measures, out int speed, out float distance)
    {
	    speed = 0;
	    distance = 0;

	    for (var index = 0; index < measures.Length; index++)
	    {
		    switch (measures[index])
		    {
			    case PerfMeas.Time0To30mph:
				    speed = Math.Max(speed, Speed30Mph);
				    break;
			    case PerfMeas.Time0To60mph:
				    speed = Math.Max(speed, Speed60Mph);
				    break;
			    case PerfMeas.Time0To100mph:
				    speed = Math.Max(speed, Speed100Mph);
				    break;
			    case PerfMeas.Time60To130mph:
				    speed = Math.Max(speed, Speed130Mph);
				    break;
			    case PerfMeas.Time0ToQuarterMile:
				    distance = Math.Max(distance, QuarterMile);
				    break;
			    case PerfMeas.Time0ToHalfMile:
				    distance = Math.Max(distance, HalfMile);
				    break;
			    case PerfMeas.Time0To100kph:
				    // Step (100) serves here as the 100 kph target.
				    speed = Math.Max(speed, (int)Step);
				    break;
			    case PerfMeas.Time0To200kph:
				    speed = Math.Max(speed, 200);
				    break;
			    case PerfMeas.Time0To300kph:
				    speed = Math.Max(speed, 300);
				    break;
			    case PerfMeas.Time100To200kph:
				    speed = Math.Max(speed, 200);
				    break;
			    case PerfMeas.Time200To300kph:
				    speed = Math.Max(speed, 300);
				    break;
			    case PerfMeas.Time0To400m:
				    distance = Math.Max(distance, 400);
				    break;
			    case PerfMeas.SpeedMax:
				    //nothing needed
				    break;
			    default:
				    throw new Exception("speed measure type");
		    }
	    }
	    
	    // SpeedMax sets neither limit, so a request for only the top speed throws here.
	    if ( speed == 0 && distance == 0 )
		    throw new Exception("Empty");
    }

    /// <summary>
    /// returns the lowest speed the measures need to start from
    /// </summary>
    private static int GetStartSpeed(PerfMeas[] measures)
    {
	    // Any measure from standstill falls to default and forces 0. {Time60To130mph,
	    // Time100To200kph} gives 97, and adding Time0To60mph gives 0.
	    var result = int.MaxValue;
	    for (var index = 0; index < measures.Length; index++)
	    {
		    switch (measures[index])
		    {
			    case PerfMeas.Time60To130mph:
				    result = Math.Min(result, Speed60Mph);
				    break;
			    case PerfMeas.Time100To200kph:
				    result = Math.Min(result, (int)Step);
				    break;
			    case PerfMeas.Time200To300kph:
				    result = Math.Min(result, 200);
				    break;
			    default:
				    result = Math.Min(result, (int) 0);
				    break;
		    }
	    }
	    return result;
    }

    /// <returns>true once both the speed and the distance limits are passed</returns>
    private bool IsBeyondLimits(int speed, float distance)
    {
	    // With limits of 97 kph and 402.336 m, a car at 120 kph that has covered only 300 m keeps
	    // running.
	    return speed > minSpeed && distance > minDistance;
    }

    /// <summary>
    /// Handles one sample in a run. Speed traps interpolate the crossing time between the previous
    /// and current sample. On the first call (time 0, lastSpeed 0), every threshold the start speed
    /// already meets gets time 0, so an interval such as 60 to 130 mph starts from zero.
    /// </summary>
    private void Track(int time, int speed)
    {
	    //running trap values for time based on speed
	    if (time30Mph == -1 && speed >= Speed30Mph)
		    time30Mph = Interpolate(lastTime, time, lastSpeed, speed, Speed30Mph);
	    if (time60Mph == -1 && speed >= Speed60Mph)
		    time60Mph = Interpolate(lastTime, time, lastSpeed, speed, Speed60Mph);
	    if (time100Mph == -1 && speed >= Speed100Mph)
		    time100Mph = Interpolate(lastTime, time, lastSpeed, speed, Speed100Mph);
	    if (time130Mph == -1 && speed >= Speed130Mph)
		    time130Mph = Interpolate(lastTime, time, lastSpeed, speed, Speed130Mph);
	    if (time100Kph == -1 && speed >= Step)
		    time100Kph = Interpolate(lastTime, time, lastSpeed, speed, Step);
	    if (time200Kph == -1 && speed >= 200)
		    time200Kph = Interpolate(lastTime, time, lastSpeed, speed, 200);
	    if (time300Kph == -1 && speed >= 300)
		    time300Kph = Interpolate(lastTime, time, lastSpeed, speed, 300);

	    //on the fly distance calculations
	    var seconds = (time - lastTime) / 1000f;
	    var speedDelta = speed - lastSpeed;
	    // Trapezoidal step: the mean of the two speeds in kph, converted to m/s. For example, 90
	    // and 100 kph over 100 ms give 95 kph = 26.39 m/s, or 2.64 m.
	    var v = (lastSpeed + speedDelta / 2f) * 1000f / 3600f;
	    var distance = lastDistance + v * seconds;

	    //running trap values for time and speed based on distance
	    if (timeQuarterMile == -1 && distance >= QuarterMile)
	    {
		    // Time and speed at the mark are interpolated by distance, using the previous and
		    // current distance as keys.
		    timeQuarterMile = Interpolate(lastTime, time, lastDistance, distance, QuarterMile);
		    speedQuarterMile = Interpolate(lastSpeed, speed, lastDistance, distance, QuarterMile);
	    }

	    if (timeHalfMile == -1 && distance >= HalfMile)
	    {
		    timeHalfMile = Interpolate(lastTime, time, lastDistance, distance, HalfMile);
		    speedHalfMile = Interpolate(lastSpeed, speed, lastDistance, distance, HalfMile);
	    }

	    if (time400m == -1 && distance >= 400f)
	    {
		    time400m = Interpolate(lastTime, time, lastDistance, distance, 400f);
		    speed400m = Interpolate(lastSpeed, speed, lastDistance, distance, 400f);
	    }
	    // maxSpeed starts at -1, so the first sample always sets it.
	    if (speed > maxSpeed)
		    maxSpeed = speed;

	    // The last* fields must be updated before the next sample, because every interpolation and
	    // distance step uses them as the lower end.
	    lastSpeed = speed;
	    lastTime = time;
	    lastDistance = distance;
	    AddHistory(time, speed);

	    var stop = IsBeyondLimits(speed, distance);

	    //stop when the speed has dropped against the speed of a while ago
	    if (time > LagMs)
	    {
		    var earlier = time - LagMs;
		    // For example, at 8000 ms the bucket for 5000 ms holds 180 kph; a current 165 kph is a
		    // 15 kph drop, more than 10, so the run stops. earlier is at least 1 ms and no later
		    // than this sample, whose bucket AddHistory has just filled.
		    if (GetHistorySpeed(earlier) - speed > SpeedDropKph)
			    stop = true;
	    }

	    if (stop)
		    done.Set();
    }

    /// <summary>
    /// Linear interpolation of the value at key between two samples
    /// </summary>
    private int Interpolate(int fromValue, int toValue, float fromKey, float toKey, float key)
    {
	    //ordering
	    if (fromKey > key || key > toKey)
		    throw new ArgumentException("input range order");

	    //trap
	    if (fromKey == toKey)
		    return fromValue;

	    // Interpolate requires fromKey ≤ key ≤ toKey, otherwise it throws. Example: times 4000 to
	    // 4100, speeds 95 to 99, key 97 give ratio 0.5 and a result of 4050. Equal keys return
	    // fromValue.
	    var ratio = (key - fromKey) / (toKey - fromKey);
	    return fromValue + (int) ( ratio * (toValue - fromValue));
    }

    /// <summary>
    /// backfills the speed history up to the interval of the sample
    /// </summary>
    private void AddHistory(int time, int speed)
    {
	    var count = speedHistory.Count;
	    var interval = time / Step;
	    // A sample that lands in a bucket that already exists is dropped, so each bucket keeps its
	    // first speed. The time-0 sample falls into the seeded bucket 0 and is not stored.
	    if (interval < count)
		    return;

	    // Gaps are backfilled with the last stored speed. Example: count 3 and a sample at 560 ms
	    // (bucket 5) adds buckets 3 and 4 with bucket 2's speed, then stores the speed at bucket
	    // 5.
	    int start_value = count == 0 ? 0 : speedHistory[count - 1];
	    for (int index = count; index < interval; index++)
		    speedHistory.Add(start_value);
	    speedHistory.Add(speed);
    }

    private int GetHistorySpeed(int time)
    {
	    // Uses the same bucketing as AddHistory and throws for a time before zero or past the last
	    // stored bucket.
	    var interval = time / Step;

	    if (interval < 0)
		    throw new ArgumentOutOfRangeException(nameof(time));

	    if (interval >= speedHistory.Count)
			throw new ArgumentOutOfRangeException(nameof(time));

	    return speedHistory[interval];
    }

    private PerfResults GetResults(PerfMeas[] measures)
    {
	    // A trap still at -1 leaves its property at the default. Interval measures need both ends
	    // and report the difference, e.g. time130Mph - time60Mph.
	    var r = new PerfResults();
	    for (var index = 0; index < measures.Length; index++)
	    {
		    var meas = measures[index];
		    switch (meas)
		    {
			    case PerfMeas.Time0To30mph:
				    if (time30Mph != -1)
					    r.Time0To30mph = time30Mph;
				    break;
			    case PerfMeas.Time0To60mph:
				    if (time60Mph != -1)
					    r.Time0To60mph = time60Mph;
				    break;
			    case PerfMeas.Time0To100mph:
				    if (time100Mph != -1)
					    r.Time0To100mph = time100Mph;
				    break;
			    case PerfMeas.Time60To130mph:
				    if (time60Mph != -1 && time130Mph != -1)
					    r.Time60To130mph = time130Mph - time60Mph;
				    break;
			    case PerfMeas.Time0ToQuarterMile:
				    if (timeQuarterMile != -1)
					    r.Time0ToQuarterMile = (int) timeQuarterMile;
				    if (speedQuarterMile != -1)
					    r.SpeedAtQuarterMileEnd = (int) speedQuarterMile;
				    break;
			    case PerfMeas.Time0ToHalfMile:
				    if (timeHalfMile != -1)
					    r.Time0ToHalfMile = (int) timeHalfMile;
				    if (speedHalfMile != -1)
					    r.SpeedAtHalfMileEnd = (int) speedHalfMile;
				    break;
			    case PerfMeas.Time0To100kph:
				    if (time100Kph != -1)
					    r.Time0To100kph = time100Kph;
				    break;
			    case PerfMeas.Time0To200kph:
				    if (time200Kph != -1)
					    r.Time0To200kph = time200Kph;
				    break;
			    case PerfMeas.Time100To200kph:
				    if (time100Kph != -1 && time200Kph != -1)
					    r.Time100To200kph = time200Kph - time100Kph;
				    break;
			    case PerfMeas.Time200To300kph:
				    if (time200Kph != -1 && time300Kph != -1)
					    r.Time200To300kph = time300Kph - time200Kph;
				    break;
			    case PerfMeas.Time0To300kph:
				    if (time300Kph != -1)
					    r.Time0To300kph = time300Kph;
				    break;
			    case PerfMeas.Time0To400m:
				    if (time400m != -1)
					    r.Time0To400m = time400m;
				    if (speed400m != -1)
					    r.SpeedAt400MetersEnd = (int)speed400m;
				    break;
			    case PerfMeas.SpeedMax:
				    if (maxSpeed != -1)
					    r.SpeedMax = (int) maxSpeed;
				    break;
			    default:
				    throw new Exception("perf measure type");
		    }
	    }
	    return r;
    }

    private void OnData(object sender, TimingProfile data)
    {
	    // Cancellation is checked per sample and ends the run through done instead of throwing.
	    var cancelled = cancelToken.IsCancellationRequested;

	    if (cancelled)
	    {
		    done.Set();
		    return;
	    }

	    var time_ms = 0;
	    var speed = 0;

	    var lag = data.Interval;
		time_ms = (int) lag.TotalMilliseconds;
	    // Speed is the first value of the first table, truncated to whole kph, and time is the
	    // sample interval in milliseconds.
	    speed = (int) data.FirstTable[0].Value;

	    switch (state)
	    {
		    // On the first sample the state is chosen by where the car is. With startSpeed 0 and
		    // the car moving, it waits for a stop (Measuring). With startSpeed 97 and the car
		    // already at 110, it waits for speed to fall below 97 (TargetReached). Otherwise it
		    // waits in Tracking.
		    case RunState.Idle:
			    if (startSpeed == 0 && speed > 0)
				    state = RunState.Measuring;
			    else if (startSpeed > 0 && speed >= startSpeed)
				    state = RunState.TargetReached;
			    else
				    state = RunState.Tracking;
			    // The posted lambda reads the state field when it runs, not when it is posted.
			    Dispatcher.Post(() => StateChanged?.Invoke(this, state));
			    break;
		    case RunState.Measuring:
				if (speed == 0)
			    {
				    state = RunState.Tracking;
				    Dispatcher.Post(() => StateChanged?.Invoke(this, state));
			    }
			    break;
		    case RunState.TargetReached:
				if (speed < startSpeed)
			    {
				    state = RunState.Tracking;
				    Dispatcher.Post(() => StateChanged?.Invoke(this, state));
			    }
			    break;
		    case RunState.Tracking:
			    // With startSpeed 0, the run starts at the first sample above 0 kph. Otherwise it
			    // starts at the first sample at or above startSpeed. That sample becomes time 0.
			    var speedLimit = startSpeed == 0 ? 1 : startSpeed;
			    if (speed >= speedLimit)
			    {
				    //start perf measurement
				    startTimeMs = time_ms;
				    state = RunState.Completed;
                    Dispatcher.Post(() => StateChanged?.Invoke(this, state));
				    Track(0, speed);
			    }
			    break;
		    case RunState.Completed:
			    // Completed is the state in which samples are tracked, with times taken relative
			    // to startTimeMs.
			    Track(time_ms - startTimeMs, speed);
			    break;
	    }
    }

    private void OnError(object sender, Exception ex)
    {
	    // Keeps the connection's exception and ends the run through done.
	    error = ex;
	    done.Set();
    }

    public static bool HasLogParam(IEnumerable<LogParam> logParams)
    {
	    var param = FindPerfParam(logParams);
	    return param != null;
    }

    private static LogParam FindPerfParam(IEnumerable<LogParam> logParams)
    {
	    // Returns the first parameter whose name starts with the prefix, comparing
	    // case-insensitively with the invariant culture, or null if none matches.
	    return logParams.FirstOrDefault(p => p.Name.StartsWith("EvbeFen.Perf", StringComparison.InvariantCultureIgnoreCase));
    }

    public static NameValueCollection ToNameValues(PerfResults results)
    {
	    var collection = new NameValueCollection();
		// A zero value counts as not measured, matching FormatTime, so unmeasured entries are left
		// out of the collection.
		if ( results.Time0To30mph != 0 )
			AddResult(collection, results, PerfMeas.Time0To30mph);
	    if ( results.Time0To60mph != 0 )
			AddResult(collection, results, PerfMeas.Time0To60mph);
	    if ( results.Time0To100mph != 0 )
		    AddResult(collection, results, PerfMeas.Time0To100mph);
	    if ( results.Time60To130mph != 0 )
		    AddResult(collection, results, PerfMeas.Time60To130mph);
	    if ( results.Time0ToQuarterMile != 0 )
		    AddResult(collection, results, PerfMeas.Time0ToQuarterMile);
	    if ( results.Time0ToHalfMile != 0 )
		    AddResult(collection, results, PerfMeas.Time0ToHalfMile);
	    if ( results.Time0To100kph != 0 )
		    AddResult(collection, results, PerfMeas.Time0To100kph);
	    if ( results.Time0To200kph != 0 )
		    AddResult(collection, results, PerfMeas.Time0To200kph);
	    if ( results.Time0To300kph != 0 )
		    AddResult(collection, results, PerfMeas.Time0To300kph);
	    if ( results.Time100To200kph != 0 )
		    AddResult(collection, results, PerfMeas.Time100To200kph);
	    if ( results.Time200To300kph != 0 )
		    AddResult(collection, results, PerfMeas.Time200To300kph);
	    if ( results.Time0To400m != 0 )
			AddResult(collection, results, PerfMeas.Time0To400m);
	    if ( results.SpeedMax != 0 )
		    AddResult(collection, results, PerfMeas.SpeedMax);
	    return collection;
    }

    private static void AddResult(NameValueCollection collection, PerfResults results, PerfMeas meas)
    {
	    // Every PerfMeas handled by FormatResult has an entry in ResultKeys, so this lookup does
	    // not miss for them.
	    var key = ResultKeys[meas];
	    var value = FormatResult(meas, results);
	    collection.Add(key, value);
    }

    public static string FormatResult(PerfMeas meas, PerfResults results)
    {
	    // A null result reads "None", and a measure outside the switch yields an empty string.
	    if (results == null)
		    return "None";

	    switch (meas)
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
			    return FormatTimeSpeed(results.Time0ToQuarterMile, results.SpeedAtQuarterMileEnd, true);
		    case PerfMeas.Time0ToHalfMile:
			    return FormatTimeSpeed(results.Time0ToHalfMile, results.SpeedAtHalfMileEnd, true);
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
			    return FormatTimeSpeed(results.Time0To400m, results.SpeedAt400MetersEnd, false);
		    case PerfMeas.SpeedMax:
			    return FormatSpeed(results.SpeedMax);
	    }
	    return "";
    }

    private static string FormatTime(int timeMs)
    {
	    if (timeMs != 0)
	    {
		    // Milliseconds go to seconds as a decimal, and the custom format prints two places
		    // with a literal s: 4567 gives "4.57s". Zero prints "--.--".
		    var time = (decimal) timeMs / 1000;
		    return $"{time:0.00s}";
	    }
	    return "--.--";
    }

    private static string FormatTimeSpeed(int timeMs, int speed, bool inMph)
    {
	    if (timeMs != 0)
	    {
		    var time = (decimal) timeMs / 1000;
		    if (inMph)
		    {
			    // The speed is stored in kph. The mph form divides by 1.609344 and truncates, so
			    // 150 kph shows as 93mph. The quarter and half mile use mph, and 400 m uses kph.
			    var speed_mph = (int) ( speed / 1.609344 );
			    return $"{time:0.00s}  {speed_mph}mph";
		    }
		    return $"{time:0.00s}  {speed}kph";
	    }
	    return "--.--";
    }

    private static string FormatSpeed(int speed)
    {
	    // Zero is treated as no top speed recorded.
	    if ( speed != 0 )
		    return $"{speed}kph";
	    return "--.--";
    }

    /// <summary>
    /// Idle picks the waiting state on the first sample. Measuring waits for speed 0, TargetReached
    /// waits for speed below startSpeed, Tracking waits for the start speed, and Completed passes
    /// samples to Track.
    /// </summary>
    public enum RunState
    {
	    Idle,
	    Measuring,
	    TargetReached,
	    Tracking,
	    Completed
    }
}
