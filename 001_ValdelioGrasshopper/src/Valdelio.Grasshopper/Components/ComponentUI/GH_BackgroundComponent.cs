using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Canvas-busy + background-solve pattern on a base class.
    ///
    /// THREAD CONTRACT — the subclass supplies exactly two things: a snapshot of the inputs
    /// (CaptureInputs, GH thread, so the task can never touch live IGH_Params), and an adapter
    /// that copies the resulting graph back onto the outputs (EmitResult, RH thread). Busy-flag,
    /// cancel marshalling, last-good caching and message handling live here and only here.
    /// </summary>
    public abstract class GH_BackgroundComponent : GH_ValdelioComponent, IBusyOwner
    {
        CancellationTokenSource _cts;
        object _pending;          // next result to flush in (set by worker, consumed in SolveInstance)
        object _lastGood;         // kept across recomputes so a mid-run setting change keeps the geometry up
        volatile bool _busy;
        bool _cancelRequested;    // RH thread only — the flag we check after the run settles
        string _cacheKey;

        // ---- progress within the busy window (RH thread only) --------------
        // Throttled to ~12 Hz, plus an immediate emit whenever the *phase* changes (the part
        // of the label before the '…').
        static string Phase(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // The phase is the label up to the first '…'. "Meshing… 40%" gives "Meshing". A label
            // without '…' is its own phase.
            var i = s.IndexOf('…');
            return i < 0 ? s : s.Substring(0, i);
        }
        DateTime _lastProgressUtc = DateTime.MinValue;
        string _lastPhase;

        protected void ReportBackgroundProgress(double fraction, string label)
        {
            string phase = Phase(label);
            var now = DateTime.UtcNow;
            // The same phase within 80 ms is dropped, which gives the ~12 Hz throttle. A changed
            // phase always goes through.
            if (phase == _lastPhase && (now - _lastProgressUtc).TotalMilliseconds < 80) return;
            _lastProgressUtc = now; _lastPhase = phase;
            // _busy is tested on the UI thread, so progress that arrives after the run has settled
            // does not repaint a finished component. Marshalling failures are swallowed.
            try { RhinoApp.InvokeOnUiThread((Action)(() => { if (_busy) ReportProgress(fraction, label); })); } catch { }
        }

        protected GH_BackgroundComponent(string name, string nickname, string description, string subCategory)
            : base(name, nickname, description, subCategory)
        {
        }

        public bool Busy => _busy;

        public void CancelRun()
        {
            // The request is only remembered while a run is active. The settle callback reads it
            // to decide whether to re-solve.
            if (_busy) _cancelRequested = true;
            StopRequestedRun();
        }

        void StopRequestedRun()
        {
            try { _cts?.Cancel(); } catch { }
        }

        // ---- snapshot hooks --------------------------------------------------
        // GH thread. Copy graphs off the wires; return null to skip this solve.
        protected abstract object CaptureInputs(IGH_DataAccess da);

        // Task thread. Pure compute on snapshots — MUST NOT touch Grasshopper.* or Rhino document state.
        protected abstract object Compute(object inputs, CancellationToken cancel);

        // RH thread. Write result graphs into the outputs.
        protected abstract void EmitResult(IGH_DataAccess da, object result);

        // Fingerprint of the computation-affecting inputs; override to enable last-good reuse.
        protected virtual string InputFingerprint(object inputs) => null;

        // ---- solve -------------------------------------------------------------

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // This is the re-solve expired by a user cancel. Warn and keep the last good geometry.
            // Clearing _cacheKey makes the next solve recompute even with unchanged inputs.
            if (_cancelRequested && _pending == null)
            {
                _cancelRequested = false;
                _cacheKey = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cancelled.");
                if (_lastGood != null) EmitResult(da, _lastGood);
                Message = "cancelled";
                return;
            }

            // A finished result is emitted without capturing inputs again or starting a new run.
            if (_pending != null)                    // background run finished — consume it
            {
                _lastGood = _pending;
                _pending = null;
                _cancelRequested = false;
                EmitResult(da, _lastGood);
                return;
            }

            var inputs = CaptureInputs(da);
            if (inputs == null) return;              // subclass declined (missing input) — keep what we have

            var key = InputFingerprint(inputs);
            // A null fingerprint never matches, so a subclass without an override recomputes on
            // every solve.
            if (key != null && key == _cacheKey)     // nothing relevant changed
            {
                if (_lastGood != null) EmitResult(da, _lastGood);
                if (_busy) Message = "computing";
                return;
            }
            _cacheKey = key;

            // Cancel any earlier run first. Its callback is then ignored because _cts no longer
            // points at its source.
            StopRequestedRun();
            var cts = new CancellationTokenSource();
            _cts = cts;
            _busy = true;
            var token = cts.Token;
            // The task is not awaited. Its outcome reaches the component only through the
            // UI-thread callback below.
            _ = Task.Run(() =>
            {
                object result = null;
                string error = null;
                bool cancelled = false;
                try { result = Compute(inputs, token); }
                catch (OperationCanceledException) { cancelled = true; }
                catch (AggregateException ae) when (ae.InnerExceptions.Any(x => x is OperationCanceledException)) { cancelled = true; }
                catch (Exception ex) { error = ex.Message; }

                try
                {
                    RhinoApp.InvokeOnUiThread((Action)(() =>
                    {
                        // A newer run may have replaced us while this one unwound; ignore the stale one.
                        if (_cts != cts) return;
                        _busy = false;
                        _cts = null;
                        ClearProgress();
                        if (cancelled)
                        {
                            // On a user cancel, with the component still in a document, re-solve
                            // so the cancel branch of SolveInstance emits the warning and the last
                            // good geometry.
                            if (_cancelRequested && OnPingDocument() != null) { ExpireSolution(true); return; }
                            Message = "cancelled";
                            OnDisplayExpired(true);
                            return;
                        }
                        if (error != null)
                        {
                            Message = "error";
                            // Clearing the key lets the same inputs retry after an error.
                            _cacheKey = null;
                            _cancelRequested = false;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                            OnDisplayExpired(true);
                            return;
                        }
                        if (OnPingDocument() == null) return;   // component removed meanwhile
                        // The result is handed over through _pending. ExpireSolution runs
                        // SolveInstance, which consumes it.
                        _pending = result;
                        ExpireSolution(true);
                    }));
                }
                catch { }
            });

            if (_lastGood != null) EmitResult(da, _lastGood);   // keep showing the last good geometry
            Message = "computing";
        }

        // ---- fingerprint helper ----------------------------------------------
        protected sealed class FingerprintBuilder
        {
            /// <summary>
            /// These are the FNV-1a 64-bit offset basis and prime, mixed once per 64-bit double
            /// pattern.
            /// </summary>
            ulong _h = 14695981039346656037UL;
            public void Add(double value) { unchecked { _h ^= (ulong)BitConverter.DoubleToInt64Bits(value); _h *= 1099511628211UL; } }
            /// <summary>
            /// Ints are hashed as doubles, so Add(3) and Add(3.0) give the same fingerprint.
            /// </summary>
            public void Add(int value) => Add((double)value);
            /// <summary>
            /// true and false hash like Add(1.0) and Add(2.0).
            /// </summary>
            public void Add(bool value) => Add(value ? 1.0 : 2.0);
            public void Add(Point3d p) { Add(p.X); Add(p.Y); Add(p.Z); }
            public void Add(BoundingBox b) { Add(b.Min); Add(b.Max); }
            /// <summary>
            /// Always 16 lowercase hex digits, zero-padded.
            /// </summary>
            public override string ToString() => _h.ToString("x16");
        }
    }
}
