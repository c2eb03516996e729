/*
 * Keeps a dynamic resource's accumulated amount and a whole-second clock. Reading the amount adds
 * recovery for every full interval since the clock, up to the renewable maximum, and stops
 * counting once the amount is full.
 */
using assets.framework.models.time;

namespace assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResourceModel {
        private int _amount;
        private long _lastUpdateTime;

        public DynamicRenewableResourceModel(int amount, int ts) {
            _amount = amount;
            _lastUpdateTime = TimeValue.GetUnixTime(ts);
        }

        private void Recount(int renewMax, int recoveryTime, int recoveryStep) {
            // At or above the maximum nothing accrues, and the clock is left as it is.
            if(_amount >= renewMax) {
                return;
            }
            double time = TimeValue.GetUnixTimeDouble();
            // The elapsed time is truncated to whole seconds before integer division, so a
            // recoveryTime of zero throws DivideByZeroException.
            int amount = _amount + (int)(time - _lastUpdateTime) / recoveryTime * recoveryStep;
            // The time counted moves on by the whole intervals only, keeping the unfinished one.
            long lastUpdateTime = _lastUpdateTime + (int)(time - _lastUpdateTime) / recoveryTime * recoveryTime;
            if(amount >= renewMax && _amount <= renewMax) {
                amount = renewMax;
            }
            // Set may rewrite the clock, so the interval-aligned time is assigned after it.
            Set(amount, recoveryTime);
            _lastUpdateTime = lastUpdateTime;
        }

        public void SetTs(double ts) {
            _amount = 0;
            _lastUpdateTime = (long)ts;
        }

        public void Set(int value, int recoveryTime) {
            if(_amount == value) {
                return;
            }
            _lastUpdateTime = TimeValue.GetUnixTime(0);
            _amount = value;
        }

        public int GetAmount(int renewMax, int recoveryTime, int recoveryStep) {
            Recount(renewMax, recoveryTime, recoveryStep);
            return _amount;
        }
    }
}
