/*
 * Coalesces bursts of refresh requests into one re-render. Each RequestUpdate cancels the pending
 * update and schedules a new background task, so only the last request of a burst runs the bound
 * state-change action. Requests closer together than the flood window raise the delay step by step
 * up to a cap, and a slower request resets it to zero. The lock guards the timing fields and the
 * token source that RequestUpdate and Dispose share.
 */
using Microsoft.AspNetCore.Components;

namespace AlvaNor.Services
{
    /// <summary>
    /// Debounces UI refresh requests while the user is typing.
    /// </summary>
    public sealed class DebouncedStateUpdater : IDisposable
    {
        private readonly ComponentBase _component;
        private readonly Action _stateHasChanged;
        private readonly Func<Task> _invokeAsync;
        private CancellationTokenSource? _debounceTokenSource;
        /// <summary>
        /// With a 30 ms step and a 150 ms cap, five fast requests in a row reach the maximum delay:
        /// 30, 60, 90, 120, 150.
        /// </summary>
        private const int MaxDebounceDelayMs = 150;
        private const int DebounceDelayIncrement = 30;
        private const int FloodDetectionWindowMs = 100;
        private readonly object _debounceLock = new();
        private int _currentDebounceDelayMs = 0;
        /// <summary>
        /// MinValue makes the first gap huge, so the first request always takes the reset branch
        /// and runs without delay.
        /// </summary>
        private DateTime _lastUpdateRequestTime = DateTime.MinValue;
        private bool _disposed;

        public DebouncedStateUpdater(Action stateHasChanged, Func<Action, Task> invokeAsync)
        {
            _stateHasChanged = stateHasChanged ?? throw new ArgumentNullException(nameof(stateHasChanged));
            _invokeAsync = () => invokeAsync(_stateHasChanged);
        }

        public void RequestUpdate()
        {
            if (_disposed) return;

            int delayMs;
            CancellationToken token;

            lock (_debounceLock)
            {
                // Checked again because Dispose may run between the first check and taking the
                // lock.
                if (_disposed) return;

                // detect if we are fast typing and increase debounce delay accordingly
                var now = DateTime.UtcNow;
                var timeSinceLastRequest = (now - _lastUpdateRequestTime).TotalMilliseconds;

                // Example: after a long pause a request gets 0 ms. One 50 ms later gets 30 ms, one
                // 40 ms after that gets 60 ms, and one 200 ms later gets 0 ms again.
                if (timeSinceLastRequest < FloodDetectionWindowMs)
                {
                    // flooding detected, increase debounce delay
                    _currentDebounceDelayMs = Math.Min(_currentDebounceDelayMs + DebounceDelayIncrement, MaxDebounceDelayMs);
                }
                else
                {
                    // normal typing speed, reset debounce delay
                    _currentDebounceDelayMs = 0;
                }

                _lastUpdateRequestTime = now;
                // Copied inside the lock so the task uses this request's delay even if a later
                // call changes the field.
                delayMs = _currentDebounceDelayMs;

                // cancel the previous debounce
                _debounceTokenSource?.Cancel();
                // Cancelling before disposing lets the earlier task see cancellation, either in
                // Task.Delay or at its check, and skip its refresh.
                _debounceTokenSource?.Dispose();

                // create new cancellation token source for this update
                _debounceTokenSource = new CancellationTokenSource();
                token = _debounceTokenSource.Token;
            }

            // debounce the update
            _ = Task.Run(async () =>
            {
                try
                {
                    if (delayMs > 0)
                    {
                        await Task.Delay(delayMs, token);
                    }

                    // A newer request or Dispose may have arrived during the wait.
                    if (!token.IsCancellationRequested && !_disposed)
                    {
                        await _invokeAsync();
                    }
                }
                catch (OperationCanceledException)
                {
                    // debounce was cancelled by a new keystroke, this is expected
                }
            }, CancellationToken.None);
        }

        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;

            lock (_debounceLock)
            {
                _debounceTokenSource?.Cancel();
                _debounceTokenSource?.Dispose();
                _debounceTokenSource = null;
            }
        }
    }
}
