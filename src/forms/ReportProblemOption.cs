/*
 * Holds a display text and a Command, both null until assigned.
 */
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class ReportProblemOption
    {
        public string Text;
        public Command Command;
        public ReportProblemOption()
        {

        }
    }
}
