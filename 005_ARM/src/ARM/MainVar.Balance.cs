namespace ARM { }
