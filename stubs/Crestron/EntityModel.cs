// Stand-in for the controller's driver entity model (Crestron.DeviceDrivers.*), which no registry
// serves: the host's side of a driver's creation, configuration steps and paired devices.
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>What the host hands a driver it creates: the definition the driver fills in.</summary>
    public class DriverControllerCreationArgs
    {
        public DriverDefinition Definition { get; } = new DriverDefinition();
    }

    /// <summary>The driver's definition: its configuration items in the order they are shown.</summary>
    public class DriverDefinition
    {
        public List<ConfigurationItem> Items { get; } = new List<ConfigurationItem>();
    }

    public enum ConfigurationItemKind { Step, Link, Text }

    /// <summary>One configuration item as the host shows it; its Id keys the values it sends back.</summary>
    public class ConfigurationItem
    {
        public string Id { get; set; }
        public string StepId { get; set; }
        public ConfigurationItemKind Kind { get; set; }
        public string Label { get; set; }
        public string Hint { get; set; }
        public string Footnote { get; set; }
        public string Value { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsSecret { get; set; }
    }

    public enum DeviceUxCategory { PowerController }

    /// <summary>Errors of an applied step, by item id ("" for the step as a whole).</summary>
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors) { }
    }

    /// <summary>The driver's side of the host's configuration steps.</summary>
    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Setup, UpdateInstance }

        protected DataDrivenConfigurationController(DriverControllerCreationArgs args) { Args = args; }

        public DriverControllerCreationArgs Args { get; }

        /// <summary>The host applies a step's values; null or empty errors accept them.</summary>
        public abstract ConfigurationItemErrors ApplyConfiguration(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    /// <summary>One value the host sends for a configuration item.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(string value) { Value = value; }

        public string Value { get; }

        public override string ToString() => Value ?? string.Empty;
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    /// <summary>The host's resources for a driver; the driver here calls none of them.</summary>
    public class DriverImplementationResources { }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    using System;
    using Crestron.DeviceDrivers.EntityModel;

    /// <summary>A configuration controller that hands each applied step to the driver's delegates.</summary>
    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;
        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> validate;
        private readonly Action<string> applied;

        /// <param name="validate">Checked first, when given; its errors keep the values from apply.</param>
        /// <param name="applied">Told of each step that apply accepted, when given.</param>
        public DelegateDataDrivenConfigurationController(DriverControllerCreationArgs args,
            Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply,
            Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> validate,
            Action<string> applied) : base(args)
        {
            this.apply = apply;
            this.validate = validate;
            this.applied = applied;
        }

        public override ConfigurationItemErrors ApplyConfiguration(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            ConfigurationItemErrors errors = validate?.Invoke(action, stepId, values);
            if (errors != null && errors.Count > 0) { return errors; }
            errors = apply(action, stepId, values);
            if (errors == null || errors.Count == 0) { applied?.Invoke(stepId); }
            return errors;
        }
    }
}
