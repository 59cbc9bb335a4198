/*
 * One DOS step, run asynchronously against the shared IDosContext.
 */
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages
{
    public interface IDosState
    {
        Task Handle(IDosContext dosContext);
    }
}
