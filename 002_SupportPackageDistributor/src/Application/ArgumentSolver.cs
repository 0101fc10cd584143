/*
 * Turns command-line tokens into an Arguments dictionary and keeps the space-joined raw text for
 * later reading through RawArguments.
 */
using System;

namespace SupportPackageDistributor.Application;

public class ArgumentSolver
{
    #region Fields
    private string _rawArguments = "";
    #endregion

    #region Properties
    public string RawArguments => _rawArguments;
    #endregion

    #region Methods
    public Arguments MapToArguments(string[] args)
    {
        _rawArguments = string.Join(" ", args);

        var output = new Arguments();

        for (var i = 0; i < args.Length; i++)
        {
            var argument = args[i];

            // Dashes are stripped before slashes, so "--name" and "/name" both become "name", and
            // "-/x" becomes "x", but "/-x" keeps its dash.
            argument = argument.Trim().TrimStart('-').TrimStart('/');

            string key;
            string value;

            if (argument.Contains('='))
            {
                // Only the text between the first and second '=' becomes the value, so "a=b=c"
                // gives key "a" and value "b".
                var pair = argument.Split('=');

                key = pair[0];
                value = pair[1];

                value = value.TrimStart('"').TrimEnd('"');
            }
            else
            {
                key = argument;
                // A bare flag maps to the string "true".
                value = "true";
            }

            // Dictionary.Add throws on a repeated key, so passing the same option twice fails the
            // whole mapping.
            output.Add(key, value);
        }

        return output;
    }
    #endregion
}
