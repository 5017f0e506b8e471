/*
 * Turns a supplier deadline, moved earlier by the agent's prepayment days, into cancellation
 * wording and penalty windows.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public static class CancelPolicy
    {
        public static string getCnxPolicy(DateTime deadline, int prePaymentDeadline)
        {
            // For example, a deadline 10 days out with 3 prepayment days gives free cancellation
            // until 7 days from today. A shifted date of today or earlier gives "Non Refundable".
            DateTime freeUntil = deadline.AddDays(-prePaymentDeadline).Date;
            return freeUntil <= DateTime.Now.Date ? "Non Refundable" : "Free CXL until " + freeUntil.ToString("dd/MM/yyyy");
        }

        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime deadline, DateTime checkIn, string traceId, string supplier, ref List<CancelPenaltyType> penalties)
        {
            // The penalty runs from the shifted deadline date to check-in. The same object is then
            // added to the list, so later changes through the ref show there too.
            penalty.Start = deadline.AddDays(-agent.PrePaymentDeadline).Date;
            penalty.End = checkIn.Date;
            penalties.Add(penalty);
        }

        public static void getDefaultCancelPolicy(ref CancelPenaltiesType policies, DateTime end)
        {
            CancelPenaltyType penalty = new CancelPenaltyType();
            penalty.AmountPercent = new AmountPercentType();
            penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
            // The default is a full-stay penalty from today to end. Its Amount is left at zero,
            // and it replaces any penalties already present.
            penalty.Start = DateTime.Now.Date;
            penalty.End = end.Date;
            policies.CancelPenalties = new[] { penalty };
        }
    }
}
