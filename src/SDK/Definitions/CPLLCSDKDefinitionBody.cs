using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// A driver's configuration as the controller shows it: steps and their items, written into the
    /// creation args' definition, the values last applied, and the rules that make items required.
    /// </summary>
    public class CPLLCSDKDefinitionBody
    {
        /// <summary>An errorsOn rule checked when its step is applied.</summary>
        public const string End = "End";

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly List<Tuple<string, string, string[]>> rules = new List<Tuple<string, string, string[]>>();
        private string step = string.Empty;

        public CPLLCSDKDefinitionBody(DriverControllerCreationArgs args)
        {
            Args = args;
        }

        public DriverControllerCreationArgs Args { get; }

        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>Starts a step; the items added after it belong to it.</summary>
        public void addStep(string id)
        {
            onConsole?.Invoke($"addStep {id}");
            step = id;
            add(new ConfigurationItem { Id = id, Kind = ConfigurationItemKind.Step, Label = id });
        }

        /// <summary>Adds a link to learn more.</summary>
        public void addLM(string url)
        {
            onConsole?.Invoke($"addLM {url}");
            add(new ConfigurationItem { Id = url, Kind = ConfigurationItemKind.Link, Label = url, Value = url, IsReadOnly = true });
        }

        /// <summary>Adds a text item; its label is its id.</summary>
        public void addString(string label, string hint, string asterisk, string value, bool isReadOnly, bool isSecret)
        {
            onConsole?.Invoke($"addString {label}");
            add(new ConfigurationItem { Id = label, Kind = ConfigurationItemKind.Text, Label = label, Hint = hint, Footnote = asterisk, Value = value, IsReadOnly = isReadOnly, IsSecret = isSecret });
        }

        /// <summary>The items must not be empty at the given point (End) of the current step.</summary>
        public void errorsOn(string at, string[] labels)
        {
            onConsole?.Invoke($"errorsOn {at} {string.Join(",", labels)}");
            lock (rules) { rules.Add(Tuple.Create(step, at, labels)); }
        }

        /// <summary>The value last applied for an item, else its default.</summary>
        public string getString(string label)
        {
            lock (values)
            {
                if (values.TryGetValue(label, out string value)) { return value; }
            }
            return Args.Definition.Items.FirstOrDefault(x => x.Id == label && x.Kind == ConfigurationItemKind.Text)?.Value;
        }

        /// <summary>Keeps the values of an applied step.</summary>
        internal void setValues(IDictionary<string, DriverEntityValue?> applied)
        {
            lock (values)
            {
                foreach (KeyValuePair<string, DriverEntityValue?> pair in applied ?? new Dictionary<string, DriverEntityValue?>())
                {
                    values[pair.Key] = pair.Value?.Value ?? string.Empty;
                }
            }
        }

        /// <summary>The items that the step's End rules require and that are empty.</summary>
        internal List<string> emptyRequired(string stepId)
        {
            lock (rules)
            {
                return rules.Where(x => x.Item1 == stepId && x.Item2 == End)
                    .SelectMany(x => x.Item3)
                    .Where(x => string.IsNullOrEmpty(getString(x)))
                    .Distinct().ToList();
            }
        }

        private void add(ConfigurationItem item) => Args.Definition.Items.Add(item);
    }
}
