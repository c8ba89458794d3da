using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// State of one sub-channel of a light. The defaults describe an absent, off channel with no
    /// dim level that is still shown, so isPresent must be set explicitly before the channel is
    /// treated as available.
    /// </summary>
    public class SOLNOTECSubLight
    {
        #region bool isPresent
        private bool _isPresent = false;
        /// <summary>
        /// available flag
        /// </summary>
        public bool isPresent
        {
            get { return _isPresent; }
            set { _isPresent = value; }
        }
        #endregion
        #region bool isShown
        private bool _isShown = true;
        /// <summary>
        /// visible flag
        /// </summary>
        public bool isShown
        {
            get { return _isShown; }
            set { _isShown = value; }
        }
        #endregion

        #region bool hasLevel
        private bool _hasLevel = false;
        /// <summary>
        /// dim level is available
        /// </summary>
        public bool hasLevel
        {
            get { return _hasLevel; }
            set { _hasLevel = value; }
        }
        #endregion

        #region bool isOn
        private bool _isOn = false;
        /// <summary>
        /// On or Off state
        /// </summary>
        public bool isOn
        {
            get { return _isOn; }
            set { _isOn = value; }
        }
        #endregion

        #region double level
        /// <summary>
        /// Nothing here clamps or validates level. hasLevel says whether the value carries meaning
        /// for this channel.
        /// </summary>
        private double _level = 0.0;
        /// <summary>
        /// Dim level
        /// </summary>
        public double level
        {
            get { return _level; }
            set { _level = value; }
        }
        #endregion

        public SOLNOTECSubLight()
        {

        }

        #region SOLNOTECScale scale
        /// <summary>
        /// Each instance starts with its own scale object, so editing one sublight's scale never
        /// affects another. Assigning through the setter shares whatever instance is passed in.
        /// </summary>
        private SOLNOTECScale _scale = new SOLNOTECScale();
        /// <summary>
        /// channel sublight scale
        /// </summary>
        public SOLNOTECScale scale
        {
            get { return _scale; }
            set { _scale = value; }
        }
        #endregion
    }

    /// <summary>
    /// superclass of switching devices (Relay & Dimmers)
    /// </summary>
    public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
    {
        #region SOLNOTECSwitchCat Category
        private SOLNOTECSwitchCat _category;
        /// <summary>
        /// (Required) physical device category
        /// </summary>
        public SOLNOTECSwitchCat Category
        {
            get { return _category; }
            set { _category = value; }
        }
        #endregion

        #region bool isDimmable
        private bool _isDimmable;
        /// <summary>
        /// optional dim function flag
        /// </summary>
        public bool isDimmable
        {
            get { return _isDimmable; }
            set { _isDimmable = value; }
        }
        #endregion

        #region bool hasIntRamp
        private bool _hasIntRamp;
        /// <summary>
        /// optional intensity ramp function flag
        /// </summary>
        public bool hasIntRamp
        {
            get { return _hasIntRamp; }
            set { _hasIntRamp = value; }
        }
        #endregion

        #region double I
        /// <summary>
        /// Documented as 0-100, but neither this setter nor setI(i, fade) clamps it. Out-of-range
        /// values reach the setI() override unchanged.
        /// </summary>
        private double _I;
        /// <summary>
        /// light level 0-100
        /// </summary>
        public double I
        {
            get { return _I; }
            set { _I = value; }
        }

        #endregion

        #region SOLNOTECScale IScale
        /// <summary>
        /// Like scale on sublights, each device gets its own scale instance unless one is assigned.
        /// </summary>
        private SOLNOTECScale _IScale = new SOLNOTECScale();
        /// <summary>
        /// light level scale
        /// </summary>
        public SOLNOTECScale IScale
        {
            get { return _IScale; }
            set { _IScale = value; }
        }
        #endregion

        #region long TT
        /// <summary>
        /// TT is the only stored duration. TTdevice is a view of it converted through TTunitMs, so
        /// writing either one changes both.
        /// </summary>
        private long _TT;
        /// <summary>
        /// transition duration in milliseconds
        /// </summary>
        public long TT
        {
            get { return _TT; }
            set { _TT = value; }
        }
        #endregion

        #region long TTunitMs
        /// <summary>
        /// The default of 1 makes TTdevice equal TT until a device declares a coarser tick.
        /// </summary>
        private long _TTunitMs = 1;
        /// <summary>
        /// number of milliseconds each transition tick represents on the device
        /// if &lt;=0 will be assumed at 1 millisecond unit
        /// </summary>
        public long TTunitMs
        {
            get { return _TTunitMs; }
            set { _TTunitMs = value; }
        }
        #endregion

        #region long TTdevice
        /// <summary>
        /// transition duration in TTunit
        /// </summary>
        public long TTdevice
        {
            get
            {
                // Integer division truncates. With TT 1550 and TTunitMs 100 this gives 15 ticks,
                // and writing 15 back stores 1500, so a sub-tick remainder is lost on a round
                // trip.
                if (TTunitMs > 0)
                    return TT / TTunitMs;

                // A zero or negative unit falls back to raw milliseconds, which also keeps the
                // division above from dividing by zero.
                return TT;
            }
            set
            {
                // This mirrors the getter's guard, so with a non-positive unit a value written and
                // read back is unchanged. With a positive unit, 20 ticks at 50 ms stores TT 1000.
                if (TTunitMs <= 0)
                    TT = value;
                else
                    TT = value * TTunitMs;
            }
        }
        #endregion

        public SOLNOTECSwitchDevice()
        {

        }


        /// <summary>
        /// Set level with TT
        /// </summary>
        /// <param name="fade"></param>
        public void setOn(long fade)
        {
            onConsole?.Invoke($"CPLLCswitchDevice.setOn(fade) {Name}, {fade}");

            // TT is written before the virtual setOn() runs, so an override that reads TT sees
            // this fade. Swapping the two lines would apply the previous fade instead.
            TT = fade;
            setOn();
        }

        /// <summary>
        /// set off with TT
        /// </summary>
        /// <param name="fade"></param>
        public void setOff(long fade)
        {
            onConsole?.Invoke($"SOLNOTECSwitchDevice.setOff(fade) {Name}, {fade}");

            // As in setOn(fade), TT must be stored before setOff() so the override picks up this
            // fade.
            TT = fade;
            setOff();
        }

        /// <summary>
        /// set Intensity (dimmer)
        /// </summary>
        /// <param name="i">intensity (0-100)</param>
        /// <param name="fade">transition in milliseconds</param>
        public void setI(double i, long fade)
        {
            onConsole?.Invoke($"SOLNOTECSwitchDevice.setI(i, fade) {Name}, {i}, {fade}");

            I = i;
            TT = fade;
            setI();
        }

        /// <summary>
        /// turn on with no fade
        /// </summary>
        public virtual void setOn()
        {

        }

        /// <summary>
        /// turn off with no fade
        /// </summary>
        public virtual void setOff()
        {

        }

        /// <summary>
        /// ramp to target load level
        /// </summary>
        public virtual void setI()
        {

        }

        /// <summary>
        /// ramp intensity up
        /// </summary>
        public virtual void setIntUp()
        {

        }

        /// <summary>
        /// ramp intensity down
        /// </summary>
        public virtual void setIntDown()
        {

        }

        /// <summary>
        /// stop intensity ramping
        /// </summary>
        public virtual void setIntStop()
        {

        }
    }

    /// <summary>
    /// tri-state device is super of shades and vent devices
    /// </summary>
    public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        #region double position
        /// <summary>
        /// Documented as 0-100, but nothing here clamps it.
        /// </summary>
        private double _position;
        /// <summary>
        /// position 0-100
        /// </summary>
        public double position
        {
            get { return _position; }
            set { _position = value; }
        }
        #endregion

        
        #region SOLNOTECScale positionScale
        private SOLNOTECScale _positionScale = new SOLNOTECScale();
        /// <summary>
        /// (Optional) Position scale
        /// </summary>
        public SOLNOTECScale positionScale
        {
            get { return _positionScale; }
            set { _positionScale = value; }
        }
        #endregion

        #region bool hasPosition
        /// <summary>
        /// hasTilt relies on this flag being true, though nothing here enforces that dependency.
        /// </summary>
        private bool _hasPosition = false;
        /// <summary>
        /// flag that serial movement is available for the device
        /// </summary>
        public bool hasPosition
        {
            get { return _hasPosition; }
            set { _hasPosition = value; }
        }
        #endregion

        #region bool hasTilt
        /// <summary>
        /// The requirement on hasPosition is not checked. Whoever sets hasTilt must also set
        /// hasPosition.
        /// </summary>
        private bool _hasTilt = false;
        /// <summary>
        /// flag that device has tilts and tilt operations after (requires hasPosition)
        /// </summary>
        public bool hasTilt
        {
            get { return _hasTilt; }
            set { _hasTilt = value; }
        }
        #endregion

        #region double tilt
        /// <summary>
        /// Documented as 0-100, but nothing here clamps it.
        /// </summary>
        private double _tilt = 0.0;
        /// <summary>
        /// percent of active tilt (0-100)
        /// </summary>
        public double tilt
        {
            get { return _tilt; }
            set { _tilt = value; }
        }
        #endregion

        #region bool hasOpenTilt
        private bool _hasOpenTilt = false;
        /// <summary>
        /// flag that device can move tilt open
        /// </summary>
        public bool hasOpenTilt
        {
            get { return _hasOpenTilt; }
            set { _hasOpenTilt = value; }
        }
        #endregion

        #region bool hasCloseTilt
        private bool _hasCloseTilt = false;
        /// <summary>
        /// flag that device can move tilt close
        /// </summary>
        public bool hasCloseTilt
        {
            get { return _hasCloseTilt; }
            set { _hasCloseTilt = value; }
        }
        #endregion

        /// <summary>
        /// command device to fully open position
        /// </summary>
        public virtual void setOpen()
        {

        }

        /// <summary>
        /// command device fully close position
        /// </summary>
        public virtual void setClose()
        {

        }

        /// <summary>
        /// command device stop at current position
        /// </summary>
        public virtual void setStop()
        {

        }

        /// <summary>
        /// command device to update position to specific value (0-100)
        /// </summary>
        /// <param name="value"></param>
        public virtual void setPosition(double value)
        {

        }

        /// <summary>
        /// command device to update tilt to fully open state
        /// </summary>
        public virtual void setTiltOpen()
        {

        }

        /// <summary>
        /// commdnd device to update tilt to fully close state
        /// </summary>
        public virtual void setTiltClose()
        {

        }

        /// <summary>
        /// command device to move to specific tilt value
        /// </summary>
        /// <param name="value"></param>
        public virtual void setTiltPosition(double value)
        {

        }
    }

    /// <summary>
    /// individual weather alert on any given weather station
    /// </summary>
    public class SOLNOTECWeatherAlert
    {
        #region string id
        /// <summary>
        /// The strings default to empty rather than null, so ToString and comparisons never meet
        /// null unless a caller assigns one.
        /// </summary>
        private string _id = string.Empty;
        /// <summary>
        /// weather alert id
        /// </summary>
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion
        #region string eventName
        private string _eventName = string.Empty;
        /// <summary>
        /// weather event name
        /// </summary>
        public string eventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }
        #endregion
        #region string headline
        private string _headline = string.Empty;
        /// <summary>
        /// primary headline of weather alert
        /// </summary>
        public string headline
        {
            get { return _headline; }
            set { _headline = value; }
        }
        #endregion
        #region string severity
        private string _severity = string.Empty;
        /// <summary>
        /// severity level of alert
        /// </summary>
        public string severity
        {
            get { return _severity; }
            set { _severity = value; }
        }

        #endregion

        #region DateTime start
        /// <summary>
        /// DateTime.MinValue marks an unset start. ToString prints it as-is rather than leaving it
        /// blank.
        /// </summary>
        private DateTime _start = DateTime.MinValue;
        /// <summary>
        /// UTC start of alert
        /// </summary>
        public DateTime start
        {
            get { return _start; }
            set { _start = value; }
        }
        #endregion
        #region DateTime end
        /// <summary>
        /// DateTime.MinValue marks an unset end. Nothing checks that end falls after start.
        /// </summary>
        private DateTime _end = DateTime.MinValue;
        /// <summary>
        /// UTC End of alert
        /// </summary>
        public DateTime end
        {
            get { return _end; }
            set { _end = value; }
        }
        #endregion

        /// <summary>
        /// text representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only eventName, severity and the time range are printed. id and headline are left
            // out of the text.
            return $@"Event({eventName},{severity}) from {start} to {end}";
        }
    }

    /// <summary>
    /// Weather Station Device
    /// </summary>
    public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice
    {
        #region bool hasWind
        /// <summary>
        /// Each hasX flag gates whether the matching readings are meaningful. The readings keep
        /// their zero defaults when the flag is false.
        /// </summary>
        private bool _hasWind = false;
        /// <summary>
        /// flag; wind device features are available
        /// </summary>
        public bool hasWind
        {
            get { return _hasWind; }
            set { _hasWind = value; }
        }
        #endregion
        #region double windSpeed
        private double _windSpeed = 0.0;
        /// <summary>
        /// mph; wind speed
        /// </summary>
        public double windSpeed
        {
            get { return _windSpeed; }
            set { _windSpeed = value; }
        }
        #endregion
        #region double windGust
        private double _windGust = 0.0;
        /// <summary>
        /// mph; wind gust
        /// </summary>
        public double windGust
        {
            get { return _windGust; }
            set { _windGust = value; }
        }
        #endregion
        #region double windLull
        private double _windLull = 0.0;
        /// <summary>
        /// mph; wind lull
        /// </summary>
        public double windLull
        {
            get { return _windLull; }
            set { _windLull = value; }
        }
        #endregion
        #region long windDirection
        private long _windDirection = 0;
        /// <summary>
        /// deg; current wind direction
        /// </summary>
        public long windDirection
        {
            get { return _windDirection; }
            set { _windDirection = value; }
        }
        #endregion

        #region bool hasRain
        private bool _hasRain = false;
        /// <summary>
        /// flag; current rain features available
        /// </summary>
        public bool hasRain
        {
            get { return _hasRain; }
            set { _hasRain = value; }
        }
        #endregion
        #region bool isRaining
        /// <summary>
        /// This is a stored flag, not computed from rainRate. Whoever writes rainRate must keep the
        /// two consistent.
        /// </summary>
        private bool _isRaining = false;
        /// <summary>
        /// flag; rainRate is greater than 0
        /// </summary>
        public bool isRaining
        {
            get { return _isRaining; }
            set { _isRaining = value; }
        }
        #endregion
        #region double rainRate
        private double _rainRate = 0.0;
        /// <summary>
        /// in/hr; rain rain rate
        /// </summary>
        public double rainRate
        {
            get { return _rainRate; }
            set { _rainRate = value; }
        }
        #endregion
        #region double rainToday
        private double _rainToday = 0.0;
        /// <summary>
        /// in; cumulative rain for the day
        /// </summary>
        public double rainToday
        {
            get { return _rainToday; }
            set { _rainToday = value; }
        }
        #endregion

        #region bool hasUV
        private bool _hasUV = false;
        /// <summary>
        /// flag; ultra violet features are available
        /// </summary>
        public bool hasUV
        {
            get { return _hasUV; }
            set { _hasUV = value; }
        }
        #endregion
        #region double uv
        private double _uv = 0.0;
        /// <summary>
        /// ultra violet index
        /// </summary>
        public double uv
        {
            get { return _uv; }
            set { _uv = value; }
        }
        #endregion

        #region bool hasSolarRadiation
        private bool _hasSolarRadiation = false;
        /// <summary>
        /// flag; solar radiation option is available
        /// </summary>
        public bool hasSolarRadiation
        {
            get { return _hasSolarRadiation; }
            set { _hasSolarRadiation = value; }
        }
        #endregion
        #region long solarRadiation
        private long _solarRadiation = 0;
        /// <summary>
        /// radiation watts per square meter
        /// </summary>
        public long solarRadiation
        {
            get { return _solarRadiation; }
            set { _solarRadiation = value; }
        }
        #endregion

        #region bool hasLightning
        private bool _hasLightning = false;
        /// <summary>
        /// flag; device as lightning detector features
        /// </summary>
        public bool hasLightning
        {
            get { return _hasLightning; }
            set { _hasLightning = value; }
        }
        #endregion
        #region long lightningDistance
        private long _lightningDistance = 0;
        /// <summary>
        /// mi; last known lightning distance
        /// </summary>
        public long lightningDistance
        {
            get { return _lightningDistance; }
            set { _lightningDistance = value; }
        }
        #endregion
        #region long lightningCount
        private long _lightningCount = 0;
        /// <summary>
        /// number of lightning event for the day
        /// </summary>
        public long lightningCount
        {
            get { return _lightningCount; }
            set { _lightningCount = value; }
        }
        #endregion
        #region DateTime lightningTime
        private DateTime _lightningTime = DateTime.MinValue;
        /// <summary>
        /// Station UTC time of the last lightning event
        /// </summary>
        public DateTime lightningTime
        {
            get { return _lightningTime; }
            set { _lightningTime = value; }
        }
        #endregion

        #region bool hasBattery
        private bool _hasBattery = false;
        /// <summary>
        /// flag; device has a battery
        /// </summary>
        public bool hasBattery
        {
            get { return _hasBattery; }
            set { _hasBattery = value; }
        }
        #endregion
        #region double batteryVolts
        private double _batteryVolts = 0.0;
        /// <summary>
        /// Volts; battery voltage reading
        /// </summary>
        public double batteryVolts
        {
            get { return _batteryVolts; }
            set { _batteryVolts = value; }
        }
        #endregion

        #region bool hasForecast
        private bool _hasForecast = false;
        /// <summary>
        /// flag; device supports forecast
        /// </summary>
        public bool hasForecast
        {
            get { return _hasForecast; }
            set { _hasForecast = value; }
        }
        #endregion

        #region string conditions
        private string _conditions = string.Empty;
        /// <summary>
        /// forcast general condition
        /// </summary>
        public string conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }
        #endregion
        #region List<SOLNOTECWeatherForecast> forecast
        /// <summary>
        /// The forecast, alerts and sensors lists start empty, never null. ToString reads
        /// forecast.Count, so assigning null through this setter makes ToString throw.
        /// </summary>
        private List<SOLNOTECWeatherForecast> _forecast = new List<SOLNOTECWeatherForecast>();
        /// <summary>
        /// list of daily forecasts
        /// </summary>
        public List<SOLNOTECWeatherForecast> forecast
        {
            get { return _forecast; }
            set { _forecast = value; }
        }
        #endregion
        #region DateTime updated
        /// <summary>
        /// Stays DateTime.MinValue until a forecast time is stored.
        /// </summary>
        private DateTime _updated = DateTime.MinValue;
        /// <summary>
        /// last updated time of forecast
        /// </summary>
        public DateTime updated
        {
            get { return _updated; }
            set { _updated = value; }
        }
        #endregion

        #region bool hasAlerts
        private bool _hasAlerts = false;
        /// <summary>
        /// flag; device serves up alerts
        /// </summary>
        public bool hasAlerts
        {
            get { return _hasAlerts; }
            set { _hasAlerts = value; }
        }
        #endregion
        #region List<SOLNOTECWeatherAlert> alerts
        private List<SOLNOTECWeatherAlert> _alerts = new List<SOLNOTECWeatherAlert>();
        /// <summary>
        /// list of current weather alerts for station
        /// </summary>
        public List<SOLNOTECWeatherAlert> alerts
        {
            get { return _alerts; }
            set { _alerts = value; }
        }
        #endregion

        #region bool hasSensors
        private bool _hasSensors = false;
        /// <summary>
        /// flag; device serves up sensors
        /// </summary>
        public bool hasSensors
        {
            get { return _hasSensors; }
            set { _hasSensors = value; }
        }
        #endregion
        #region List<SOLNOTECWeatherSensor> sensors
        private List<SOLNOTECWeatherSensor> _sensors = new List<SOLNOTECWeatherSensor>();
        /// <summary>
        /// list of available sensors connected to station
        /// </summary>
        public List<SOLNOTECWeatherSensor> sensors
        {
            get { return _sensors; }
            set { _sensors = value; }
        }
        #endregion

        #region bool isStationPressure
        /// <summary>
        /// True means pressure readings are station pressure, false means sea-level pressure.
        /// </summary>
        private bool _isStationPressure = false;
        /// <summary>
        /// flag; station or sea level pressure
        /// </summary>
        public bool isStationPressure
        {
            get { return _isStationPressure; }
            set { _isStationPressure = value; }
        }
        #endregion
        #region bool hasElevation
        private bool _hasElevation = false;
        /// <summary>
        /// flag; station serves up elevation
        /// </summary>
        public bool hasElevation
        {
            get { return _hasElevation; }
            set { _hasElevation = value; }
        }
        #endregion
        #region double elevation
        private double _elevation = 0.0;
        /// <summary>
        /// ft; elevation of station
        /// </summary>
        public double elevation
        {
            get { return _elevation; }
            set { _elevation = value; }
        }
        #endregion

        public override string ToString()
        {
            // The temperature, humidity, wind and rain parts vanish when their flag is false. The
            // Lightning(...) and forecast(...) parts always appear, with empty parentheses when
            // there is no lightning detector. The F and % suffixes are appended here whatever unit
            // the value holds.
            return @"Device(" + ID + @") " + Name
                + (hasTemperature ? $@"  {temperature}F" : "")
                + (hasHumidity ? $@"  {humidity}%" : "")
                + (hasWind ? $@" Wind( {windSpeed}, {windGust}, {windDirection} )" : "")
                + (hasRain ? $@" Rain( {isRaining}, {rainToday} )" : "")
                + $@" Lightning({(hasLightning ? $@"{lightningCount}, {lightningDistance}" : "")}), forecast({forecast.Count})";
        }
    }

    /// <summary>
    /// daily forecast on any given weather station
    /// </summary>
    public class SOLNOTECWeatherForecast
    {
        #region DateTime date
        private DateTime _date = DateTime.MinValue;
        /// <summary>
        /// date for forecast
        /// </summary>
        public DateTime date
        {
            get { return _date; }
            set { _date = value; }
        }
        #endregion
        #region string conditions
        private string _conditions = string.Empty;
        /// <summary>
        /// general weather condition
        /// </summary>
        public string conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }
        #endregion
        #region string icon
        private string _icon = string.Empty;
        /// <summary>
        /// icon URL for display reference
        /// </summary>
        public string icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        #endregion
        #region double high
        private double _high = 0.0;
        /// <summary>
        /// Fahrenheit high temperature
        /// </summary>
        public double high
        {
            get { return _high; }
            set { _high = value; }
        }
        #endregion
        #region double low
        private double _low = 0.0;
        /// <summary>
        /// Fahrenheit low temperature
        /// </summary>
        public double low
        {
            get { return _low; }
            set { _low = value; }
        }
        #endregion
        #region long precipChance
        private long _precipChance = 0;
        /// <summary>
        /// precipitation chance percent (0-100)
        /// </summary>
        public long precipChance
        {
            get { return _precipChance; }
            set { _precipChance = value; }
        }
        #endregion

        /// <summary>
        /// string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $@"forecast.day {date} {conditions}, {high} {low}, {precipChance}";
        }
    }

    /// <summary>
    /// One sensor reported by a weather station. It carries every reading field, and ToString
    /// prints all of them regardless of kind.
    /// </summary>
    public class SOLNOTECWeatherSensor
    {
        #region string id
        private string _id = string.Empty;
        /// <summary>
        /// sensor id
        /// </summary>
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion
        #region string name
        /// <summary>
        /// Names can repeat, so lookups should go by id.
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// sensor name, not unique. used as friendly name
        /// </summary>
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        #endregion
        #region SOLNOTECWeatherSensorKind kind
        private SOLNOTECWeatherSensorKind _kind;
        /// <summary>
        /// kind of sensor
        /// </summary>
        public SOLNOTECWeatherSensorKind kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        #endregion
        #region bool isPresent
        private bool _isPresent = false;
        /// <summary>
        /// is the sensor available to read
        /// </summary>
        public bool isPresent 
        { 
            get { return _isPresent; } 
            set { _isPresent = value; }
        }
        #endregion

        #region double temperature
        private double _temperature = 0.0;
        /// <summary>
        /// temperature read fron sensor
        /// </summary>
        public double temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }
        #endregion
        #region long humidity
        /// <summary>
        /// Starts at -1 rather than 0, so a sensor never read differs from a real 0% reading.
        /// ToString then prints H(-1).
        /// </summary>
        private long _humidity = -1;
        /// <summary>
        /// relative humidity read from sensor
        /// </summary>
        public long humidity
        {
            get { return _humidity; }
            set { _humidity = value; }
        }
        #endregion
        #region double value
        private double _value = 0.0;
        /// <summary>
        /// current general value for the sensor
        /// </summary>
        public double value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
        #region bool isWet
        private bool _isWet = false;
        /// <summary>
        /// only applies to leaky sensors
        /// </summary>
        public bool isWet
        {
            get { return _isWet; }
            set { _isWet = value; }
        }
        #endregion

        public override string ToString()
        {
            // The doubled quotes inside the verbatim string emit literal quotes around the name.
            // The "(not found)" marker appears only when isPresent is false.
            return $@"{id}:""{name}"" {kind} {(isPresent ? "" : @"(not found)")} T({temperature}) H({humidity}) V({value}) W({isWet})";
        }
    }
}
