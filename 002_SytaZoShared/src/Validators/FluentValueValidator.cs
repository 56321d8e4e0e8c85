/*
 * Wraps FluentValidation so that a single value, rather than a property of an object, can be
 * checked against rules given as a lambda. The check is exposed as a delegate that returns the
 * error messages.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaZo.Shared.Validators;

public class FluentValueValidator<T> : AbstractValidator<T>
{
    /// <summary>
    ///     Constructor for this class
    ///     SampleUsage: var validator = new FluentValueValidator&lt;string&gt;(rules => rules.MinimumLength(6));
    /// </summary>
    public FluentValueValidator(Action<IRuleBuilderInitial<T, T>> rule)
    {
        // RuleFor(x => x) makes the value itself the rule target, and the caller's lambda attaches
        // its rules to that target.
        rule(RuleFor(x => x));
    }

    protected override bool PreValidate(ValidationContext<T> context, ValidationResult result)
    {
        // A null value stops validation before any rule runs and yields one fixed failure with an
        // empty property name.
        if (context.InstanceToValidate == null)
        {
            result.Errors.Add(new ValidationFailure("", "Värde saknas"));
            return false;
        }

        return true;
    }

    
    private IEnumerable<string> ValidateValue(T arg)
    {
        // Returns the messages of all failed rules, or an empty array when the value is valid.
        var result = Validate(arg);
        if (result.IsValid)
            return Array.Empty<string>();
        return result.Errors.Select(e => e.ErrorMessage);
    }
    /// <summary>
    ///     Gets the validation delegate.
    /// </summary>
    /// <value>
    ///     The validation delegate.
    /// </value>
    public Func<T, IEnumerable<string>> Validation => ValidateValue;
}
