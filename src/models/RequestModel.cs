/*
 * RequestModel declares no members; PrintRequestModel carries text lines to print and a
 * cash-drawer flag.
 */
using System;
using System.Collections.Generic;

namespace SoldaNex.app.models
{
    class RequestModel
    {
    }
    class PrintRequestModel
    {
        public List<string> Datas { get; set; }
        public Boolean IsOpenCashDrawer { get; set; }
    }
}
