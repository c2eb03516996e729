/*
 * Keeps a renewable amount and the time recovery was last counted. Reads add whole recovery
 * intervals up to the renewable maximum, while sets may go up to the hard maximum.
 */
using assets.framework.core.repositories;
using assets.framework.models.time;
using System;

namespace assets.framework.models.resources.renewableResources {
    public class RenewableResourceModel {
        private int _amount;

        public RenewableResourceModel(RawNode initNode) {
            _amount = initNode.GetInt("amount");
            LastUpdateTime = initNode.GetDouble("ts", 0);
        }

        public double LastUpdateTime { get; private set; } 

        private void Recount(int renewMax, int max, int recoveryTime, int recoveryStep) {
            double time = TimeValue.GetUnixTimeDouble();
            // Amount 3, interval 60, step 2 and 130 s elapsed: two intervals give 7, and the clock
            // moves to now − 10, keeping the partial 10 s.
            int amount = _amount + ((int)((time - LastUpdateTime) / recoveryTime)) * recoveryStep;

            if(amount >= renewMax) {
                amount = renewMax;
            }
            LastUpdateTime = time - (time - LastUpdateTime) % recoveryTime;
            if(_amount < amount) {
                Set(amount, max, renewMax);
            }
        }

        public void Set(int value, int max, int renewMax) {
            if(_amount == value) {
                return;
            }
            if(value < 0) {
                throw new Exception("Значение ресурса не может быть меньше нуля!");
            }
            // Dropping from full to below the renewable maximum restarts the clock at now, so time
            // spent full earns nothing.
            if(_amount >= renewMax && value < renewMax) {
                LastUpdateTime = TimeValue.GetUnixTimeDouble();
            }
            _amount = ((value < max) ? value : max);
        }

        public int GetAmount(int renewMax, int max, int recoveryTime, int recoveryStep) {
            Recount(renewMax, max, recoveryTime, recoveryStep);
            return _amount;
        }
    }
}
