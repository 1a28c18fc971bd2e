/*
 * Lazily yields a fixed, ordered set of 21 driving-behaviour parameter rows for one behaviour
 * mode. Only the values change from mode to mode, and each row picks them from five flags set by
 * matching the mode against looked-up names. Numeric rows go through CreateParameter, or through
 * CreateSpeedParameter for mainline. Text rows go through CreateLabelParameter and carry null
 * where a mode has no value.
 */
using System.Collections.Generic;

internal static partial class DrivingBehaviorCatalog
{
    internal static IEnumerable<BehaviorParameter> CreateRows(string mode)
    {
        // A mode that matches none of the five names leaves every flag false, so in each row below
        // it takes the last fallback branch.
        bool turn = mode == RuntimeGuard.Lookup(1924407083);
        bool receive = mode == RuntimeGuard.Lookup(1924407068);
        bool onRamp = mode == RuntimeGuard.Lookup(1924407043);
        bool offRamp = mode == RuntimeGuard.Lookup(1924407156);
        bool mainline = mode == RuntimeGuard.Lookup(1924407161);

        // Mainline passes a single number, -12, to CreateSpeedParameter; every other mode passes
        // two numbers, -15 and -12, plus the turn flag.
        yield return mainline
            ? CreateSpeedParameter(RuntimeGuard.Lookup(1924562840), RuntimeGuard.Lookup(1924407138), -12d)
            : CreateParameter(RuntimeGuard.Lookup(1924562840), RuntimeGuard.Lookup(1924407138), turn, -15d, -12d, true, RuntimeGuard.Lookup(1924405893), null);

        // For non-mainline modes the first number is -15 on an on-ramp and -12 otherwise; the int
        // result widens to double.
        yield return mainline
            ? CreateSpeedParameter(RuntimeGuard.Lookup(1924562927), RuntimeGuard.Lookup(1924407107), -8d)
            : CreateParameter(RuntimeGuard.Lookup(1924562927), RuntimeGuard.Lookup(1924407107), turn, onRamp ? -15 : -12, -8d, true, RuntimeGuard.Lookup(1924405893), null);

        // Shared by the next two rows: mainline and off-ramp each get their own section label, and
        // every other mode passes null.
        string sectionLabel = mainline ? RuntimeGuard.Lookup(1924423935) : offRamp ? RuntimeGuard.Lookup(1924423855) : null;

        // The | operators bind before ?:, so receive or on-ramp gives 100 and any other mode gives
        // 150.
        yield return CreateParameter(RuntimeGuard.Lookup(1924562730), RuntimeGuard.Lookup(1924423880), turn | offRamp | mainline, receive | onRamp ? 100 : 150, 250d, false, RuntimeGuard.Lookup(1924423698), sectionLabel);

        yield return CreateParameter(RuntimeGuard.Lookup(1924562782), RuntimeGuard.Lookup(1924423692), turn | offRamp | mainline, receive ? 50 : onRamp ? 100 : 150, 250d, false, RuntimeGuard.Lookup(1924423698), sectionLabel);

        yield return mainline
            ? CreateSpeedParameter(RuntimeGuard.Lookup(1924546731), RuntimeGuard.Lookup(1924423773), -2.5)
            : CreateParameter(RuntimeGuard.Lookup(1924546731), RuntimeGuard.Lookup(1924423773), turn, onRamp ? -12 : -4, -2.5, true, RuntimeGuard.Lookup(1924405893), null);

        yield return mainline
            ? CreateSpeedParameter(RuntimeGuard.Lookup(1924546789), RuntimeGuard.Lookup(1924424125), -0.5)
            : CreateParameter(RuntimeGuard.Lookup(1924546789), RuntimeGuard.Lookup(1924424125), turn, onRamp ? -12d : -2.5, -1.5, true, RuntimeGuard.Lookup(1924405893), null);

        // The second number is 6 for receive, off-ramp or mainline, and 2 for turn, on-ramp or an
        // unmatched mode.
        yield return CreateParameter(RuntimeGuard.Lookup(1924546581), RuntimeGuard.Lookup(1924424088), turn, 1.5, receive | offRamp | mainline ? 6 : 2, true, RuntimeGuard.Lookup(1924532087), null);

        // The first number is 0.25 only for turn or an unmatched mode and 0.1 otherwise; the
        // second is 0.9 for off-ramp or mainline and 1 for the rest.
        yield return CreateParameter(RuntimeGuard.Lookup(1924546993), RuntimeGuard.Lookup(1924406490), turn, receive | onRamp | offRamp | mainline ? 0.1 : 0.25, offRamp | mainline ? 0.9 : 1d, false, string.Empty, null);

        // Tested in order: receive gives -32.3, off-ramp or mainline -32.2, on-ramp -20, and
        // anything else -15. For example, turn yields -15 and -8.
        yield return CreateParameter(RuntimeGuard.Lookup(1924546945), RuntimeGuard.Lookup(1924424167), turn, receive ? -32.3 : offRamp | mainline ? -32.2 : onRamp ? -20 : -15, receive | offRamp | mainline ? -3 : -8, true, RuntimeGuard.Lookup(1924405893), null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424129), turn | offRamp | mainline ? null : receive ? RuntimeGuard.Lookup(1924423998) : RuntimeGuard.Lookup(1924407278));

        // Compares mode with a sixth name, which decides the value only when turn, mainline,
        // off-ramp and receive all failed.
        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924423938), turn | mainline ? null : offRamp ? RuntimeGuard.Lookup(1924424010) : receive ? RuntimeGuard.Lookup(1924424005) : mode == RuntimeGuard.Lookup(1924424057) ? RuntimeGuard.Lookup(1924424016) : RuntimeGuard.Lookup(1924424044));

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424332), turn | mainline ? null : offRamp ? RuntimeGuard.Lookup(1924424240) : RuntimeGuard.Lookup(1924424427));

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924406396), turn ? null : receive ? RuntimeGuard.Lookup(1924424204) : offRamp | mainline ? RuntimeGuard.Lookup(1924424210) : RuntimeGuard.Lookup(1924424226));

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924406361), receive ? RuntimeGuard.Lookup(1924424210) : offRamp ? RuntimeGuard.Lookup(1924424291) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424273), receive ? RuntimeGuard.Lookup(1924424204) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924406683), receive ? RuntimeGuard.Lookup(1924424210) : mainline ? RuntimeGuard.Lookup(1924424693) : offRamp ? RuntimeGuard.Lookup(1924424626) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424496), mainline ? RuntimeGuard.Lookup(1924424571) : receive ? RuntimeGuard.Lookup(1924424204) : offRamp ? RuntimeGuard.Lookup(1924424453) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424542), mainline ? RuntimeGuard.Lookup(1924424859) : receive ? RuntimeGuard.Lookup(1924424204) : offRamp ? RuntimeGuard.Lookup(1924424865) : null);

        // The last three rows carry a value only for off-ramp; every other mode yields them with
        // null.
        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424956), offRamp ? RuntimeGuard.Lookup(1924424240) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424920), offRamp ? RuntimeGuard.Lookup(1924424765) : null);

        yield return CreateLabelParameter(RuntimeGuard.Lookup(1924424722), offRamp ? RuntimeGuard.Lookup(1924424804) : null);
    }
}
