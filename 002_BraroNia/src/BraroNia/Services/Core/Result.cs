/*
 * Ok and Err are the only way to build a Result, and IsOk alone tells the two apart, since the
 * unused side is left at its default.
 */
namespace BraroNia.Services.Core
{
    public interface IResult<TOk, TErr>
    {
        bool IsOk();
    }

    /// <summary>
    /// Either a value or an error.
    /// </summary>
    public class Result<TOk, TErr> : IResult<TOk, TErr>
    {
        private readonly bool ok;

        private Result(bool ok, TOk value, TErr error)
        {
            this.ok = ok;
            Value = value;
            Error = error;
        }

        public TOk Value { get; }

        public TErr Error { get; }

        /// <summary>
        /// Ok(null) still reports IsOk as true, so a null Value does not mean failure.
        /// </summary>
        public static Result<TOk, TErr> Ok(TOk value) => new Result<TOk, TErr>(true, value, default);

        public static Result<TOk, TErr> Err(TErr error) => new Result<TOk, TErr>(false, default, error);

        public bool IsOk() => ok;
    }

    public class Failure<T>
    {
        public Failure(T error)
        {
            Error = error;
        }

        public T Error { get; }
    }
}
