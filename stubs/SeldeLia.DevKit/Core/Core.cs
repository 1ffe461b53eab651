// Stand-in for the SeldeLia.DevKit framework: the core helpers, extensions, messages and attributes.
using System.Globalization;
using System.Net.Mail;
using System.Resources;

namespace SeldeLia.DevKit.Core.Helpers
{
    /// <summary>The outcome of a request: its value, or the message of the failure.</summary>
    public class Result<T>
    {
        private Result(bool isSuccess, T value, string message)
        {
            IsSuccess = isSuccess;
            Value = value;
            Message = message;
        }

        public bool IsSuccess { get; }
        public T Value { get; }
        public string Message { get; }

        public static Result<T> Success(T value) => new(true, value, null);
        public static Result<T> Failure(string message) => new(false, default, message);
    }

    public class CommandResult
    {
        public string Message { get; private init; }
        public string Id { get; private init; }

        public static CommandResult Create(string message, string id) => new() { Message = message, Id = id };
    }

    public class QueryOptions(bool skipPaging = false)
    {
        public bool SkipPaging { get; } = skipPaging;
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public static class InputValidator
    {
        public static bool IsValidEmail(string input) =>
            MailAddress.TryCreate(input, out var address) && address.Address == input;
    }
}

namespace SeldeLia.DevKit.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmptyOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }

    public static class DateTimeExtensions
    {
        /// <summary>A day label: "dd MMM" when the range lies in one year, else with the year too.</summary>
        public static string ToShortDateString(this DateTime date, DateTime fromDateTime, DateTime toDateTime) =>
            date.ToString(fromDateTime.Year == toDateTime.Year ? "dd MMM" : "dd MMM yyyy", CultureInfo.InvariantCulture);
    }
}

namespace SeldeLia.DevKit.Core.Exceptions
{
    /// <summary>A value put into a message: plain text, or the text of a key in a resource type.</summary>
    public class MessagePlaceholder
    {
        private readonly string _text;
        private readonly Type _resourceType;

        private MessagePlaceholder(string text, Type resourceType)
        {
            _text = text;
            _resourceType = resourceType;
        }

        public static MessagePlaceholder CreatePlainText(string text) => new(text, null);
        public static MessagePlaceholder CreateResource(string key, Type resourceType) => new(key, resourceType);

        public string GetText() => _resourceType is null ? _text : new ResourceManager(_resourceType).GetString(_text) ?? _text;
    }
}

namespace SeldeLia.DevKit.Core.Resources
{
    /// <summary>The framework's shared messages, in CoreResource.resx.</summary>
    public class CoreResource
    {
    }

    public enum CoreMessageKeys
    {
        Record_Not_Found
    }
}

namespace SeldeLia.DevKit.Core.Attributes
{
    /// <summary>Keeps a request and its result out of the request logs.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DoNotLogAttribute : Attribute
    {
    }
}
