/*
 * Gives the game state machine's named transitions as extension methods on GameStateMachine<T>,
 * each returning the machine's member of the same name typed as ResponseTransition<T>. Callers use
 * them to reach a transition and change it, for example with SetLazyAnimation, which builds the
 * animation from the current response when the transition fires. The methods keep no state and
 * create nothing; each one is a single read of the machine.
 */
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
    /// <summary>
    /// The machine's transitions in the form the slot components ask for them:
    /// machine.StopToScatter&lt;SpinResponse&gt;() is machine.StopToScatter.
    /// </summary>
    public static class GameStateMachineTransitions
    {
        /// <summary>
        /// The T : SpinResponse bound, shared by every method here, offers these accessors only on
        /// machines whose response type is SpinResponse or a type derived from it.
        /// </summary>
        public static ResponseTransition<T> MakeRequestToStopFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopFreeSpin;
        }

        public static ResponseTransition<T> MakeRequestToStopBeginFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopBeginFreeSpin;
        }

        public static ResponseTransition<T> MakeRequestToStopBeginGift<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopBeginGift;
        }

        public static ResponseTransition<T> MakeRequestToStopGift<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopGift;
        }

        public static ResponseTransition<T> MakeRequestToStopRegularSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopRegularSpin;
        }

        public static ResponseTransition<T> MakeRequestToStopScatter<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.MakeRequestToStopScatter;
        }

        /// <summary>
        /// Like the rest, this returns the member as the machine holds it, so a null member comes
        /// back as null.
        /// </summary>
        public static ResponseTransition<T> ImmediatelyStopToStop<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.ImmediatelyStopToStop;
        }

        /// <summary>
        /// This file only reads the transitions; which one fires is decided by each transition's
        /// own test of the posted response event, as in ResponseTransition.EventTest.
        /// </summary>
        public static ResponseTransition<T> StopToFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToFreeSpin;
        }

        public static ResponseTransition<T> StopToEndFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToEndFreeSpin;
        }

        public static ResponseTransition<T> StopToBeginGiftSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToBeginGiftSpin;
        }

        public static ResponseTransition<T> StopToGiftSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToGiftSpin;
        }

        public static ResponseTransition<T> StopToEndGiftFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToEndGiftFreeSpin;
        }

        public static ResponseTransition<T> StopToBeginFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToBeginFreeSpin;
        }

        public static ResponseTransition<T> StopToScatter<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.StopToScatter;
        }

        public static ResponseTransition<T> RegularSpinToIdle<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.RegularSpinToIdle;
        }

        /// <summary>
        /// The Bonus transitions are returned the same way, and the order of the methods here has
        /// no effect on the machine.
        /// </summary>
        public static ResponseTransition<T> BonusToBeginFreeSpin<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.BonusToBeginFreeSpin;
        }

        public static ResponseTransition<T> BonusToScatter<T>(this GameStateMachine<T> machine) where T : SpinResponse
        {
            return machine.BonusToScatter;
        }
    }
}
