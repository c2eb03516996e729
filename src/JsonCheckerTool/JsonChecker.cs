/*
 * Validates JSON syntax as a push-driven state machine: the caller feeds each character to Check
 * in order, then calls FinalCheck once at end of input. Step dispatches on _state. Token states
 * (strings, escapes, literals, numbers) take characters as they come, while structural states skip
 * white space and then expect a value, key, colon, comma or closer. A stack of open containers
 * tells a comma whether a key or a value follows, and makes each closer match its opener. A number
 * has no terminator, so the first character after one is run through Step again as whatever
 * follows a value.
 */
using System;
using System.Collections.Generic;

namespace JsonCheckerTool
{
    /// <summary>
    /// Checks JSON syntax one character at a time. Check throws at the first character that
    /// cannot continue a valid document, and FinalCheck throws when the document is not complete.
    /// </summary>
    public class JsonChecker
    {
        /// <summary>
        /// Value and Key are the states after a comma or colon. The First variants also accept an
        /// immediate closer, so [] and {} pass while [1,] and {"a":1,} fail.
        /// </summary>
        private enum State
        {
            Value,
            FirstValue,
            Key,
            FirstKey,
            Colon,
            AfterValue,
            String,
            Escape,
            Unicode,
            Literal,
            Minus,
            /// <summary>
            /// Zero is a lone leading 0. AfterDigits never accepts a digit, so in "01" the 1 is
            /// handed to AfterValue and rejected.
            /// </summary>
            Zero,
            Integer,
            Point,
            Fraction,
            Exponent,
            ExponentSign,
            ExponentDigits
        }

        // Open containers, '{' or '['.
        private readonly Stack<char> _containers = new Stack<char>();
        /// <summary>
        /// Starting at Value lets the whole document be any value, including a bare scalar such as
        /// 42 or "x".
        /// </summary>
        private State _state = State.Value;
        /// <summary>
        /// Set when a string opens, so its closing quote leads to Colon for a key and to AfterValue
        /// for a value.
        /// </summary>
        private bool _stringIsKey;
        private int _unicodeDigits;
        /// <summary>
        /// One of "true", "false" or "null", chosen by the first letter in StartValue.
        /// </summary>
        private string _literal;
        /// <summary>
        /// Index of the next expected letter. It starts at 1 because StartValue has already
        /// consumed the first letter.
        /// </summary>
        private int _literalIndex;
        /// <summary>
        /// One-based count of characters passed to Check, used only in the error message.
        /// </summary>
        private int _position;

        /// <summary>
        /// The position is advanced before stepping, so the first character is reported as
        /// character 1.
        /// </summary>
        public void Check(char c)
        {
            _position++;
            if (!Step(c))
            {
                throw new FormatException("JSON syntax error at character " + _position + ": '" + c + "'");
            }
        }

        public void FinalCheck()
        {
            // A number still open at end of input is closed here only if it ends on a digit. "1.5"
            // ends in Fraction and passes, while "1." (Point), "-" (Minus) or "1e" (Exponent) stay
            // incomplete and fail below.
            if (_state == State.Zero || _state == State.Integer || _state == State.Fraction || _state == State.ExponentDigits)
            {
                _state = State.AfterValue;
            }
            // The document is complete only when a value has ended and every container is closed.
            // Empty input, still in Value, fails, and so does "[1", which is in AfterValue with
            // one container open.
            if (_state != State.AfterValue || _containers.Count != 0)
            {
                throw new FormatException("JSON text ends before the document is complete");
            }
        }

        /// <summary>
        /// Returns false to reject c. States that the first switch does not handle fall through to
        /// white-space skipping and the structural switch, so white space inside a token is never
        /// skipped.
        /// </summary>
        private bool Step(char c)
        {
            switch (_state)
            {
                case State.String:
                    if (c == '"')
                    {
                        _state = _stringIsKey ? State.Colon : State.AfterValue;
                        return true;
                    }
                    if (c == '\\')
                    {
                        _state = State.Escape;
                        return true;
                    }
                    // Any other character from space upward is accepted, so a raw tab or newline
                    // inside a string is rejected.
                    return c >= ' ';
                case State.Escape:
                    if (c == 'u')
                    {
                        _unicodeDigits = 0;
                        _state = State.Unicode;
                        return true;
                    }
                    _state = State.String;
                    // The state returns to String before the test, but a letter that is not a
                    // single-character JSON escape is still rejected.
                    return "\"\\/bfnrt".IndexOf(c) >= 0;
                case State.Unicode:
                    if (!Uri.IsHexDigit(c))
                    {
                        return false;
                    }
                    if (++_unicodeDigits == 4)
                    {
                        _state = State.String;
                    }
                    return true;
                case State.Literal:
                    // Letters must match in order, so "nul" followed by anything else fails. A
                    // literal cut short at end of input fails in FinalCheck because it is not
                    // AfterValue.
                    if (c != _literal[_literalIndex])
                    {
                        return false;
                    }
                    if (++_literalIndex == _literal.Length)
                    {
                        _state = State.AfterValue;
                    }
                    return true;
                case State.Minus:
                    // A minus must be followed by a digit, so "-." and "-a" are rejected.
                    return StartDigits(c);
                case State.Zero:
                    return AfterDigits(c);
                case State.Integer:
                    // Further digits stay in Integer. Anything else goes to AfterDigits, which
                    // takes a point or an exponent or else ends the number.
                    return IsDigit(c) || AfterDigits(c);
                case State.Point:
                    // At least one digit must follow the point, so "1.e5" and "1." followed by "]"
                    // are rejected.
                    return NextIfDigit(c, State.Fraction);
                case State.Fraction:
                    if (IsDigit(c))
                    {
                        return true;
                    }
                    if (c == 'e' || c == 'E')
                    {
                        _state = State.Exponent;
                        return true;
                    }
                    // In "[1.5]" the ']' ends the fraction, and the re-run Step then checks it as
                    // a closer.
                    return EndNumber(c);
                case State.Exponent:
                    if (c == '+' || c == '-')
                    {
                        _state = State.ExponentSign;
                        return true;
                    }
                    // A sign is optional, but a digit is required, so "1e" followed by "]" or
                    // "1e+" followed by "," fails.
                    return NextIfDigit(c, State.ExponentDigits);
                case State.ExponentSign:
                    return NextIfDigit(c, State.ExponentDigits);
                case State.ExponentDigits:
                    return IsDigit(c) || EndNumber(c);
            }

            // White space ends a number through EndNumber and is then accepted here under
            // AfterValue.
            if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
            {
                return true;
            }

            switch (_state)
            {
                case State.FirstValue:
                    // Only directly after '[' may ']' come before any value.
                    return c == ']' ? Close('[') : StartValue(c);
                case State.Value:
                    return StartValue(c);
                case State.FirstKey:
                case State.Key:
                    // Only directly after '{' may '}' come instead of a key. After a comma a
                    // quoted key is required.
                    if (_state == State.FirstKey && c == '}')
                    {
                        return Close('{');
                    }
                    if (c != '"')
                    {
                        return false;
                    }
                    _stringIsKey = true;
                    _state = State.String;
                    return true;
                case State.Colon:
                    if (c != ':')
                    {
                        return false;
                    }
                    _state = State.Value;
                    return true;
                case State.AfterValue:
                    // With no open container the document is complete and only white space may
                    // follow.
                    if (_containers.Count == 0)
                    {
                        return false;
                    }
                    if (c == ',')
                    {
                        // After a comma, an object needs a key and an array needs a value.
                        _state = _containers.Peek() == '{' ? State.Key : State.Value;
                        return true;
                    }
                    if (c == '}')
                    {
                        return Close('{');
                    }
                    // Close checks the innermost container, so "[1}" fails.
                    return c == ']' && Close('[');
            }
            return false;
        }

        /// <summary>
        /// A brace or bracket pushes its opener and enters the matching First state. The letters t,
        /// f and n start literals, and every other character must begin a number.
        /// </summary>
        private bool StartValue(char c)
        {
            switch (c)
            {
                case '{':
                    _containers.Push('{');
                    _state = State.FirstKey;
                    return true;
                case '[':
                    _containers.Push('[');
                    _state = State.FirstValue;
                    return true;
                case '"':
                    _stringIsKey = false;
                    _state = State.String;
                    return true;
                case '-':
                    _state = State.Minus;
                    return true;
                case 't':
                    return StartLiteral("true");
                case 'f':
                    return StartLiteral("false");
                case 'n':
                    return StartLiteral("null");
            }
            // Any character that is not a digit is rejected here, including ']' after a comma.
            return StartDigits(c);
        }

        private bool StartLiteral(string literal)
        {
            _literal = literal;
            _literalIndex = 1;
            _state = State.Literal;
            return true;
        }

        /// <summary>
        /// Used both for the first character of a number and for the one after a minus. A 0 enters
        /// Zero so that no digit may follow it, and 1 to 9 enter Integer.
        /// </summary>
        private bool StartDigits(char c)
        {
            if (c == '0')
            {
                _state = State.Zero;
                return true;
            }
            return NextIfDigit(c, State.Integer);
        }

        /// <summary>
        /// Shared by Zero and Integer. Both may go on with a fraction or an exponent.
        /// </summary>
        private bool AfterDigits(char c)
        {
            if (c == '.')
            {
                _state = State.Point;
                return true;
            }
            if (c == 'e' || c == 'E')
            {
                _state = State.Exponent;
                return true;
            }
            return EndNumber(c);
        }

        /// <summary>
        /// A number ends at the first character that cannot continue it, and that character is
        /// then checked as whatever follows a value.
        /// </summary>
        private bool EndNumber(char c)
        {
            _state = State.AfterValue;
            // The re-run Step starts in AfterValue, which never calls EndNumber, so the recursion
            // is only one level deep.
            return Step(c);
        }

        private bool NextIfDigit(char c, State next)
        {
            if (!IsDigit(c))
            {
                return false;
            }
            _state = next;
            return true;
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Fails when no container is open or the innermost one does not match. On success the
        /// closed container is itself a finished value, so AfterValue follows.
        /// </summary>
        private bool Close(char open)
        {
            if (_containers.Count == 0 || _containers.Peek() != open)
            {
                return false;
            }
            _containers.Pop();
            _state = State.AfterValue;
            return true;
        }
    }
}
