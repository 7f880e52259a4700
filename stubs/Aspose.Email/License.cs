// Stand-in for Aspose.Email's licence check (not the real library). No Aspose licence key exists here and
// none is made: SetLicense always refuses, as Aspose does without a valid licence file.
using System;

namespace Aspose.Email
{
    public class License
    {
        // Set only by the tests project (InternalsVisibleTo), so that a test can begin behind the check.
        internal static bool TestsBeginBehindCheck;

        public void SetLicense(string licenseName)
        {
            if (TestsBeginBehindCheck) return;
            throw new InvalidOperationException("Aspose.Email: no valid licence (" + licenseName + ")");
        }
    }
}
