using System.Collections.Generic;

namespace ARM
{
    public partial class ClientAPI
    {
        /// <summary>
        /// Возвращает состояние КОП
        /// </summary>
        /// <param name="meterList">ID приборов, для которых читать состояние</param>
        /// <param name="task">Задача массчитки</param>
        /// <param name="dcuId">ID КСПД</param>
        /// <param name="idOnDCU">ID устройства, подключённого к КСПД</param>
        /// <returns></returns>
        public List<cApiDisconnectControl> GetRelayState(List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            // The first argument false makes this a read-only request, so no target state is
            // passed and null goes in its place.
            return relayInternalFunc(false, null, meterList, UpdateIdFunc, task, dcuId, idOnDCU);
        }

        /// <summary>
        /// Управление состоянием КОП
        /// </summary>
        /// <param name="dcSet">Новое состояние</param>
        /// <param name="meterList">ID приборов, для которых читать состояние</param>
        /// <param name="task">Задача массчитки</param>
        /// <param name="dcuId">ID КСПД</param>
        /// <param name="idOnDCU">ID устройства, подключённого к КСПД</param>
        /// <returns></returns>
        public List<cApiDisconnectControl> SetRelayState(cApiDisconnectControl dcSet, List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            // The first argument true makes this a switching request; dcSet is passed on unchanged
            // as the target state.
            return relayInternalFunc(true, dcSet, meterList, UpdateIdFunc, task, dcuId, idOnDCU);
        }

        /// <summary>
        /// Управление состоянием КОП
        /// </summary>
        /// <param name="state">Новое состояние: 1: включить (соединить), 0: выключить (разъединить)</param>
        /// <param name="meterList">ID приборов, для которых читать состояние</param>
        /// <param name="task">Задача массчитки</param>
        /// <param name="dcuId">ID КСПД</param>
        /// <param name="idOnDCU">ID устройства, подключённого к КСПД</param>
        /// <returns></returns>
        public List<cApiDisconnectControl> SetRelayState(int state, List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            cApiDisconnectControl dc = new cApiDisconnectControl();
            // Only 1 and 0 set output_state. Any other value leaves it as the new
            // cApiDisconnectControl was created, and the request is still sent as a switching
            // request.
            if (state == 1)
                dc.output_state = ClientAPI.cConnected;
            else if (state == 0)
                dc.output_state = ClientAPI.cDisconnected;

            // This uses the same path as the overload taking cApiDisconnectControl, so meterList,
            // task, dcuId and idOnDCU select meters the same way for both.
            return relayInternalFunc(true, dc, meterList, UpdateIdFunc, task, dcuId, idOnDCU);
        }
    }
    
}
